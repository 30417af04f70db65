/*
 * Asks the user for a line or a block of text in a popup and hands it back to an awaiting caller.
 * The constructor sets the popup up, showing the title, message and each button only when it has
 * text. Show pushes the popup, sets the shared App.IsShowPopup flag and waits on a task. Accepting
 * non-empty text completes that task with the text, and every other way out completes it with ""
 * and clears the flag.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayPromptPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Created by Show, so a handler that runs before Show finds it null and completes nothing;
        /// TrySetResult lets a second dismissal pass without throwing.
        /// </summary>
        private TaskCompletionSource<string> _tcs = null;

        /// <summary>
        /// The display PromptPopup
        /// </summary>
        public DisplayPromptPopup(string title, string message, string accept = null, string cancel = null, string placeholder = "", int maxLength = 255, Keyboard keyb = null)
        {
            InitializeComponent();

            // The popup shown is closed first, so its caller goes on.
            if (App.IsShowPopup)
            {
                App.CloseShownPopup();
            }

            //Check input define
            if (maxLength == -1)
            {
                // A maxLength of -1 selects the multi-line editor with no length limit; any other
                // value caps the single-line entry, e.g. the default 255.
                EditorText.IsVisible = true;
                EditorText.Placeholder = placeholder;
            }
            else
            {
                //Show EntryText
                EntryText.IsVisible = true;
                EntryText.MaxLength = maxLength;
                EntryText.Placeholder = placeholder;
            }

            //Check keyboard
            if (keyb != null)
            {
                // Both inputs get the keyboard, since only the visible one matters.
                EntryText.Keyboard = keyb;
                EditorText.Keyboard = keyb;
            }

            //Show LabelTitle
            if (!string.IsNullOrEmpty(title))
            {
                LabelTitle.Text = title;
                LabelTitle.IsVisible = true;
            }

            //Show LabelMessage
            if (!string.IsNullOrEmpty(message))
            {
                LabelMessage.Text = message;
                LabelMessage.IsVisible = true;
            }

            //Show ButtonAccept
            if (!string.IsNullOrEmpty(accept))
            {
                ButtonAccept.Text = accept;
                ButtonAccept.IsVisible = true;
            }

            //Show ButtonCancel
            if (!string.IsNullOrEmpty(cancel))
            {
                ButtonCancel.Text = cancel;
                ButtonCancel.IsVisible = true;
            }

            //Show SplitLine
            if (!string.IsNullOrEmpty(accept) && !string.IsNullOrEmpty(cancel))
            {
                // The split line only separates two buttons, so it needs both.
                SplitLine.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //focus
            if (!EntryText.IsVisible)
                EditorText.Focus();
            else
                EntryText.Focus();

            // A second after appearing, Padding is changed and set back, which makes the popup lay
            // itself out again before the keyboard offset is turned on.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(1000);

                //Refresh
                Padding = new Thickness(1, 1, 1, 1);
                Padding = new Thickness(0, 0, 0, 0);
                HasSystemPadding = false;
                HasKeyboardOffset = true;
            });
        }

        public async Task<string> Show()
        {
            _tcs = new TaskCompletionSource<string>();

            // The task exists before the push, so a dismissal during the push is not lost.
            await PopupNavigation.Instance.PushAsync(this, true);
            App.IsShowPopup = true;
            return await _tcs.Task;
        }

        private async void ButtonAccept_Clicked(object sender, EventArgs args)
        {
            string retvalue;

            //Get Value
            if (!EntryText.IsVisible)
                retvalue = EditorText.Text;
            else
                retvalue = EntryText.Text;

            //Checked
            if (!string.IsNullOrEmpty(retvalue))
            {
                // Text of blanks counts as given; empty text keeps the popup open, so the caller's
                // "" always means no answer.
                await PopupNavigation.Instance.PopAsync(true);
                App.IsShowPopup = false;
                _tcs?.TrySetResult(retvalue);//Successful
            }
            else
            {
                //Retry
                if (!EntryText.IsVisible) EditorText.Focus();
                else EntryText.Focus();
            }
        }

        private async void ButtonCancel_Clicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            _tcs?.TrySetResult("");
        }

        private async void OnClose(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            _tcs?.TrySetResult("");
        }

        protected override bool OnBackgroundClicked()
        {
            // Only the flag and result are set here; the base method decides whether the popup
            // closes.
            App.IsShowPopup = false;
            _tcs?.TrySetResult("");
            return base.OnBackgroundClicked();
        }

        protected override bool OnBackButtonPressed()
        {
            App.IsShowPopup = false;
            _tcs?.TrySetResult("");
            return base.OnBackButtonPressed();
        }
    }
}
