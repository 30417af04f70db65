using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using TorriTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FactorPopupPage : ContentPage
    {
    }
}
