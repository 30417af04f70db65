using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec
{
    /// <summary>
    /// The signed-in shell: the shop (MainPageInto) as detail and the basket as the flyout that
    /// ShowBasketMenu opens.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : FlyoutPage
    {
        public MainPage()
        {
            InitializeComponent();

            // MainPageInto first: its constructor creates the static BasketItems that BasketPage reads.
            Detail = new MainPageInto();

            Flyout = new Views.BasketPage();
        }
    }
}
