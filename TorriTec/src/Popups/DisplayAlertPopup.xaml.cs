/*
 * A modal alert popup that shows an optional title, image, message and up to two buttons, and lets
 * a caller await the user's choice. The constructor decides which parts are visible. Show pushes
 * the page and returns a task. The button, close, background and back handlers complete that task,
 * with true only for accept. App.IsShowPopup is shared state marking that a popup is up: Show sets
 * it after the push, and each handler clears it.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayAlertPopup : PopupPage
    {
        private readonly LgC Lg = new LgC();
        /// <summary>
        /// Show creates this, so it is null before then and the null-conditional calls do nothing.
        /// TrySetResult keeps only the first result, so a second dismissal does not throw.
        /// </summary>
        private TaskCompletionSource<bool> _tcs = null;
        public DisplayAlertPopup(string title, string message, string accept = null, string cancel = null, int alertimg = 0)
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
            // Alert Image
            if (alertimg > 0)
            {
                // The number picks an embedded image, e.g. 2 loads "Alert2.png". With no image,
                // the message is centered instead.
                ImageAlert.Source = Lg.EmbededImage("Alert" + alertimg.ToString() + ".png");
                ImageAlert.IsVisible = true;
            }
            else
            { LabelMessage.HorizontalTextAlignment = TextAlignment.Center; }

            if (!string.IsNullOrEmpty(message))
            {
                LabelMessage.Text = message;
                LabelMessage.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(accept))
            {
                ButtonAccept.Text = accept;
                ButtonAccept.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(cancel))
            {
                ButtonCancel.Text = cancel;
                ButtonCancel.IsVisible = true;
            }
            // The divider is shown only when both buttons are visible.
            if (!string.IsNullOrEmpty(accept) && !string.IsNullOrEmpty(cancel))
            {
                SplitLine.IsVisible = true;
            }
        }


        public async Task<bool> Show()
        {

            _tcs = new TaskCompletionSource<bool>();
            await PopupNavigation.Instance.PushAsync(this, true);
            App.IsShowPopup = true;
            // The caller stays suspended here until a handler sets the result.
            return await _tcs.Task;
        }


        private async void ButtonAccept_Clicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            _tcs?.TrySetResult(true);
        }
        private async void ButtonCancel_Clicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            _tcs?.TrySetResult(false);
        }
        private async void OnClose(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            _tcs?.TrySetResult(false);
        }

        /// <summary>
        /// A background tap resolves the task as false without popping the page here, and the base
        /// call handles the rest.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            App.IsShowPopup = false;
            _tcs?.TrySetResult(false);
            return base.OnBackgroundClicked();
        }

        protected override bool OnBackButtonPressed()
        {
            App.IsShowPopup = false;
            _tcs?.TrySetResult(false);
            return base.OnBackButtonPressed();
        }
    }
}
