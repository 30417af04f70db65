// Stand-in for Rg.Plugins.Popup: Rg.Plugins.Popup.Pages.PopupPage, a page shown above the app on the popup stack.
using System.Linq;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        // Layout hints for a real screen (status bar padding, lifting above the keyboard); kept as set.
        public bool HasSystemPadding { get; set; }

        public bool HasKeyboardOffset { get; set; }

        // How the popup would animate in and out; the stand-in phone draws no frames, so it is kept as set.
        public ScaleAnimation Animation { get; set; }

        // A tap beside the popup: true closes it.
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }

        // The back key goes to the top popup: unless an override keeps it (returns true without
        // calling base), the popup closes and the key is spent.
        protected override bool OnBackButtonPressed()
        {
            if (PopupNavigation.Instance.PopupStack.LastOrDefault() != this)
                return false;
            _ = PopupNavigation.Instance.PopAsync();
            return true;
        }
    }
}
