/*
 * A popup page lets the user pick one payment option from up to four buttons, each shown only when
 * its name appears in a comma-separated list given to the constructor. Show pushes the page and
 * returns a task that completes with the chosen option's name, or an empty string when the close
 * button, background tap or back button ends it. Show sets the shared App.IsShowPopup flag after
 * pushing, and every exit path clears it. Show must run before a choice, since the handlers skip
 * setting a result while _tcs is still null.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;

namespace TorriTec.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChargePopup : PopupPage
    {
        /// <summary>
        /// Each Show call creates a new one. TrySetResult lets only the first exit set the result,
        /// and later ones are ignored.
        /// </summary>
        TaskCompletionSource<string> _tcs;

        public ChargePopup(string title, string message, string banknames)
        {
            InitializeComponent();

            if (App.IsShowPopup)
            {
                // The popup shown is closed first, so its caller goes on.
                App.CloseShownPopup();
            }

            if (!string.IsNullOrEmpty(title))
            {
                LabelTitle.Text = title;
                LabelTitle.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(message))
            {
                LabelMessage.Text = message;
                LabelMessage.IsVisible = true;
            }

            // banknames must not be null. Names match exactly, case and spaces included, so
            // "BankSadad, BankMellat" shows only Sadad. Unknown names are skipped.
            var bankNames = banknames.Split(',');
            foreach (var bankName in bankNames)
            {
                if (bankName == "BankSadad")
                    BankSadad.IsVisible = true;
                else if (bankName == "BankMellat")
                    BankMellat.IsVisible = true;
                else if (bankName == "BankIkc")
                {
                    BankIkc.IsVisible = true;
                    SplitLineBankIkc.IsVisible = true;
                }
                else if (bankName == "BankCartToCart")
                {
                    BankCartToCart.IsVisible = true;
                    SplitLineBottom.IsVisible = true;
                }
            }

            // Length counts every entry, matched or not: "BankSadad,Other" has length 2 and shows
            // SplitLine with one button visible.
            if (bankNames.Length >= 2)
            {
                SplitLine.IsVisible = true;
            }
        }

        public async Task<string> Show()
        {
            // create a new TaskCompletionSource object
            _tcs = new TaskCompletionSource<string>();
            if (App.IsShowPopup)
                App.CloseShownPopup();

            // show the custom popup page
            await PopupNavigation.Instance.PushAsync(this, true);
            // The flag is set only once the push animation has finished.
            App.IsShowPopup = true;

            // when returned the TaskCompletionSource object return the result of the task
            return await _tcs.Task;
        }

        /// <summary>
        /// The page is popped before the result is set, so the awaiting caller resumes after the
        /// popup is gone.
        /// </summary>
        async void BankSadad_Clicked(object sender, System.EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            // set the task result
            _tcs?.TrySetResult("BankSadad");
        }

        async void BankMellat_Clicked(object sender, System.EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            // set the task result
            _tcs?.TrySetResult("BankMellat");
        }

        async void BankIkc_Clicked(object sender, System.EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            // set the task result
            _tcs?.TrySetResult("BankIkc");
        }

        async void BankCartToCart_Clicked(object sender, System.EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            // set the task result
            _tcs?.TrySetResult("BankCartToCart");
        }

        /// <summary>
        /// An empty string tells the caller that no option was chosen.
        /// </summary>
        async void OnClose(object sender, System.EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            // set the task result
            _tcs?.TrySetResult("");
        }

        /// <summary>
        /// Unlike the button handlers, this does not pop the page itself. It returns the base
        /// class's decision.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            App.IsShowPopup = false;
            // set the task result
            _tcs?.TrySetResult("");
            return base.OnBackgroundClicked();
        }

        protected override bool OnBackButtonPressed()
        {
            App.IsShowPopup = false;
            // set the task result
            _tcs?.TrySetResult("");
            return base.OnBackButtonPressed();
        }
    }
}
