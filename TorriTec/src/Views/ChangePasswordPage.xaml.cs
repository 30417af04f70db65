/*
 * Lets the user change their password through a validated form and a server call. The button
 * handler checks the three entries in order and stops at the first failure with a popup, then
 * focuses the offending entry. When all checks pass, it posts the old and new passwords with an
 * encrypted combined secret. On success it stores the returned token and closes the modal page. On
 * failure it counts the attempt, re-enables the form and clears all three entries.
 */
using System;
using System.Net.Http;
using TorriTec.Models;
using TorriTec.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        readonly LgC Lg = new LgC();
        /// <summary>
        /// Counts failed server attempts; it is never reset while this page instance lives.
        /// </summary>
        int ChangePasswordPageCounter = 0;

        public ChangePasswordPage()
        {
            InitializeComponent();
        }

        private async void OnButtonChangePasswordClick(object sender, EventArgs e)
        {
            // After the eleventh failed attempt the counter is 11, and every later click is
            // ignored without any message.
            if (ChangePasswordPageCounter > 10) return;
            if (string.IsNullOrEmpty(EntryOldPassword.Text))
            {
                DisplayAlertPopup myPopup = new DisplayAlertPopup("توجه", "لطفاً رمز عبور قبلی را وارد نمائید!", "بله متوجه شدم", "", 1);
                await myPopup.Show();
                EntryOldPassword.Focus();
                return;
            }

            if (string.IsNullOrEmpty(EntryNewPassword.Text))
            {
                DisplayAlertPopup myPopup = new DisplayAlertPopup("توجه", "لطفاً رمز عبور جدید را وارد نمائید!", "بله متوجه شدم", "", 1);
                await myPopup.Show();
                EntryNewPassword.Focus();
                return;
            }

            // The empty case was already rejected above, so only length matters here: "abcd" (4)
            // is refused and "abcde" (5) passes.
            if (!string.IsNullOrEmpty(EntryNewPassword.Text) && EntryNewPassword.Text.Length < 5)
            {
                DisplayAlertPopup myPopup = new DisplayAlertPopup("توجه", "رمز عبور باید حداقل 5 حرفی باشد!", "بله متوجه شدم", "", 1);
                await myPopup.Show();
                EntryNewPassword.Focus();
                return;
            }
            
            
            if (string.IsNullOrEmpty(EntryReNewPassword.Text))
            {
                DisplayAlertPopup myPopup = new DisplayAlertPopup("توجه", "لطفاً تکرار رمز عبور جدید را وارد نمائید!", "بله متوجه شدم", "", 1);
                await myPopup.Show();
                EntryReNewPassword.Focus();
                return;
            }

            // Plain string equality, so case and whitespace differences count as a mismatch.
            if (EntryNewPassword.Text != EntryReNewPassword.Text)
            {
                DisplayAlertPopup myPopup = new DisplayAlertPopup("توجه", "رمز جدید و تکرار آن باید عین هم باشند!", "بله متوجه شدم", "", 1);
                await myPopup.Show();
                EntryReNewPassword.Focus();
                return;
            }

            if (EntryOldPassword.Text == EntryNewPassword.Text)
            {
                DisplayAlertPopup myPopup = new DisplayAlertPopup("توجه", "رمز جدید نباید با رمز قدیمی یکسان باشد!", "بله متوجه شدم", "", 1);
                await myPopup.Show();
                EntryNewPassword.Focus();
                return;
            }

            // Disables the whole form during the request so a second click cannot start a parallel
            // submit.
            StackAllPage.IsEnabled = false;
            ActivityIndicatorPage.IsVisible = true;
            // SecretON is the old and new passwords concatenated, for example "abc"+"defgh" gives
            // "abcdefgh", and encrypted with the stored "InitKey" property.
            StatusResponse getresult = await App.rcs.ClientPostAsync<ChangePasswordItem, StatusResponse>("changepassword", new ChangePasswordItem() { OldPassword = EntryOldPassword.Text, NewPassword = EntryNewPassword.Text, SecretON = Lg.EncryptData(EntryOldPassword.Text + EntryNewPassword.Text, (string)Application.Current.Properties["InitKey"]) });
            if (getresult != null && getresult.Status)
            {
                // On success, Msg carries the new token, which is persisted and also cached in
                // App.XToken for later requests.
                Application.Current.Properties["Token"] = getresult.Msg;
                await Application.Current.SavePropertiesAsync();
                App.XToken = getresult.Msg;
                DependencyService.Get<IToast>().Show("رمز عبور با موفقیت تغییر یافت");
                await Navigation.PopModalAsync(false);
            }
            else
            {
                // A null response, shown as a connection error, also counts toward the attempt
                // limit.
                ChangePasswordPageCounter++;
                DependencyService.Get<IToast>().Show(getresult?.Msg ?? "خطا در برقراری ارتباط");
                StackAllPage.IsEnabled = true;
                ActivityIndicatorPage.IsVisible = false;
                EntryOldPassword.Text = "";
                EntryNewPassword.Text = "";
                EntryReNewPassword.Text = "";
            }
        }
        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }
        protected override bool OnBackButtonPressed()
        {
            // The pop is not awaited, and returning true stops the default back-button handling.
            Navigation.PopModalAsync(false);
            return true;
        }
    }
}
