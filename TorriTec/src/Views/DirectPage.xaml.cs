/*
 * Shows a web page in a WebView, passing App.XToken and a page marker in its query string.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectPage : ContentPage
    {
        public DirectPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates webView from the XAML.
            Loadhtml();
        }

        private void Loadhtml()
        {
            webView.Source = "https://webapp.store.example/?token=" + App.XToken + "&gotp=DirectPage";
        }
    }
}
