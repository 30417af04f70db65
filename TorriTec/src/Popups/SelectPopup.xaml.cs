/*
 * A popup page shows an optional title, an optional message and up to three choice buttons, and
 * lets the caller await which one was picked. Show pushes the page, sets App.IsShowPopup and waits
 * on a TaskCompletionSource. The A, B and C buttons pop the page and complete that wait with 1, 2
 * or 3. The close handler, a background tap or the back button complete it with 0.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPopup : PopupPage
    {
        /// <summary>
        /// Null until Show runs, so the handlers' ?. calls complete nothing if the page was never
        /// shown through Show.
        /// </summary>
        TaskCompletionSource<int> _tcs = null;

        public SelectPopup(string title, string message, string selectA = null, string selectB = null, string selectC = null)
        {
            InitializeComponent();

            if (App.IsShowPopup)
            {
                // The popup shown is closed first, so its caller goes on.
                App.CloseShownPopup();
            }

            // Each label or button stays in its XAML state unless its string is non-empty.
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

            if (!string.IsNullOrEmpty(selectA))
            {
                ButtonselectA.Text = selectA;
                ButtonselectA.IsVisible = true;
            }

            if (!string.IsNullOrEmpty(selectB))
            {
                ButtonselectB.Text = selectB;
                ButtonselectB.IsVisible = true;
            }

            if (!string.IsNullOrEmpty(selectC))
            {
                ButtonselectC.Text = selectC;
                ButtonselectC.IsVisible = true;
            }

            // A divider appears only between two adjacent shown buttons. For example, passing A
            // and C without B shows neither line.
            if (!string.IsNullOrEmpty(selectA) && !string.IsNullOrEmpty(selectB))
            {
                SplitLineA.IsVisible = true;
            }

            if (!string.IsNullOrEmpty(selectB) && !string.IsNullOrEmpty(selectC))
            {
                SplitLineB.IsVisible = true;
            }
        }

        public async Task<int> Show()
        {
            // A fresh source per call means a reshown page waits for a new answer.
            _tcs = new TaskCompletionSource<int>();
            await PopupNavigation.Instance.PushAsync(this);
            App.IsShowPopup = true;

            return await _tcs.Task;
        }

        async void ButtonSelectA_Clicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync();
            App.IsShowPopup = false;
            // TrySetResult keeps the first answer, so a later close or background tap cannot throw
            // or override it.
            _tcs?.TrySetResult(1);
        }

        async void ButtonSelectB_Clicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync();
            App.IsShowPopup = false;
            _tcs?.TrySetResult(2);
        }

        async void ButtonSelectC_Clicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync();
            App.IsShowPopup = false;
            _tcs?.TrySetResult(3);
        }

        async void OnClose(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync();
            App.IsShowPopup = false;
            _tcs?.TrySetResult(0);
        }

        /// <summary>
        /// Unlike the button handlers, this does not pop the page itself. It returns the base
        /// result.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            App.IsShowPopup = false;
            _tcs?.TrySetResult(0);
            return base.OnBackgroundClicked();
        }

        protected override bool OnBackButtonPressed()
        {
            App.IsShowPopup = false;
            _tcs?.TrySetResult(0);
            return base.OnBackButtonPressed();
        }
    }
}
