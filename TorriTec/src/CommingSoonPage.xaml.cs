/*
 * Shows a XAML-defined page bound to itself, popping the top modal page without animation when the
 * back button is pressed.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TorriTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommingSoonPage : ContentPage
    {
		public CommingSoonPage()
		{
			InitializeComponent ();
			BindingContext = this;
		}

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync(false);
            // Returning true marks the press as handled, so the default back navigation does not
            // run as well.
            return true;
        }

      
    }
}
