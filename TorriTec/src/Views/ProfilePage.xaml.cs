/*
 * Loads a user profile from the "profile" endpoint into entry fields and radio buttons, lets the
 * user edit it, and posts the edits to "saveprofile". The constructor locks the page behind an
 * activity indicator until the load succeeds and stores the record's UID in loaduid, which saving
 * depends on. Saving runs field checks that stop at the first failure with an alert popup and
 * focus on that field. A successful save broadcasts "RefreshProfile" and closes the modal page, as
 * do the dismiss and back buttons.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using TorriTec.Models;
using TorriTec.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        private readonly LgC Lg = new LgC();
        /// <summary>
        /// Stays 0 until a profile with a non-empty username has loaded; the save handler sends
        /// nothing while it is 0.
        /// </summary>
        int loaduid = 0;
        public ProfilePage()
        {
            InitializeComponent();
            // The page is unlocked only when the response has Status true and a non-empty
            // Username; on any other result it stays disabled with the indicator showing.
            StackAllPage.IsEnabled = false;
            ActivityIndicatorPage.IsVisible = true;

            Device.BeginInvokeOnMainThread(async () =>
            {
                ProfileResponse getItems = await App.rcs.ClientPostAsync<NullRequest, ProfileResponse>("profile", null);
                if (getItems != null)
                {
                    if (getItems.Status)
                    {
                        UserInfo itm = getItems.UInfo.FirstOrDefault();
                        if (!string.IsNullOrEmpty(itm.Username))
                        {
                            StackAllPage.IsEnabled = true;
                            ActivityIndicatorPage.IsVisible = false;
                            loaduid = itm.UID;
                            EntryUsername.Text = itm.Username;
                            // A true Jensiyat checks RadioButtonMard and false checks
                            // RadioButtonZan; null leaves both unchecked, so the save check later
                            // makes the user pick one.
                            if (itm.Jensiyat != null)
                            {
                                var jens = (bool)itm.Jensiyat;
                                if (jens)
                                {
                                    RadioButtonMard.IsChecked = true;
                                }
                                else if (!jens)
                                {
                                    RadioButtonZan.IsChecked = true;
                                }
                            }
                            EntryName.Text = itm.Name;
                            EntrySurName.Text = itm.SurName;
                            EntryTelphone.Text = itm.Telphone;
                            EntryMobile.Text = itm.Mobile;
                            EntryEmail.Text = itm.Email;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Tapping the label beside a radio button checks that button as well.
        /// </summary>
        protected void LabelZan_Tapped(object sender, EventArgs args)
        {
            RadioButtonZan.IsChecked = true;
        }

        protected void LabelMard_Tapped(object sender, EventArgs args)
        {
            RadioButtonMard.IsChecked = true;
        }

        private async void OnButtonSaveProfileClick(object sender, EventArgs e)
        {
            // Checks run in field order and return at the first failure, so each click shows at
            // most one alert.
            if (string.IsNullOrEmpty(EntryUsername.Text))
            {
                await new DisplayAlertPopup("توجه", "لطفاً نام کاربری را وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                EntryUsername.Focus();
                return;
            }
            if (RadioButtonMard.IsChecked == false && RadioButtonZan.IsChecked == false)
            {
                await new DisplayAlertPopup("توجه", "لطفاً جنسیت آقا یا خانم بودن خود را مشخص نمائید!", "بله متوجه شدم", "", 1).Show();
                RadioButtonZan.Focus();
                return;
            }
            // The name must be 3 to 20 characters long: "Al" is rejected and "Ali" passes.
            if (string.IsNullOrEmpty(EntryName.Text) || (!string.IsNullOrEmpty(EntryName.Text) && (EntryName.Text.Length < 3 || EntryName.Text.Length > 20)))
            {
                await new DisplayAlertPopup("توجه", "لطفاً نام را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                EntryName.Focus();
                return;
            }
            if (string.IsNullOrEmpty(EntrySurName.Text) || (!string.IsNullOrEmpty(EntrySurName.Text) && (EntrySurName.Text.Length < 3 || EntrySurName.Text.Length > 20)))
            {
                await new DisplayAlertPopup("توجه", "لطفاً نام خانوادگی را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                EntrySurName.Focus();
                return;
            }
            // The telephone is optional; when given it must be 0 followed by exactly ten digits,
            // so "02112345678" passes and "2112345678" fails.
            if (!string.IsNullOrEmpty(EntryTelphone.Text) && !System.Text.RegularExpressions.Regex.IsMatch(EntryTelphone.Text, "^0[0-9]{10}$"))
            {
                await new DisplayAlertPopup("توجه", "لطفاً شماره تلفن را با پیش شماره به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                EntryTelphone.Focus();
                return;
            }
            // Unlike the telephone, mobile and email text are passed to Lg even when empty.
            if (!Lg.Checkmobile(EntryMobile.Text))
            {
                await new DisplayAlertPopup("توجه", "لطفاً موبایل را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                EntryMobile.Focus();
                return;
            }
            if (!Lg.Checkmail(EntryEmail.Text))
            {
                await new DisplayAlertPopup("توجه", "لطفاً ایمیل را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                EntryEmail.Focus();
                return;
            }
            if (loaduid > 0)
            {
                StackAllPage.IsEnabled = false;
                ActivityIndicatorPage.IsVisible = true;

                // The gender is sent as the string "True" or "False", taken from RadioButtonMard's
                // state.
                StatusResponse getresult = await App.rcs.ClientPostAsync<UserInfo, StatusResponse>("saveprofile", new UserInfo
                {
                    UID = loaduid,
                    Username = EntryUsername.Text,
                    Jensiyat = RadioButtonMard.IsChecked ? "True" : "False",
                    Name = EntryName.Text,
                    SurName = EntrySurName.Text,
                    Telphone = EntryTelphone.Text,
                    Mobile = EntryMobile.Text,
                    Email = EntryEmail.Text
                });
                if (getresult != null)
                {
                    if (getresult.Status)
                    {
                        // The message is sent before the popup and the modal pop, so subscribers
                        // are notified while this page is still open.
                        MessagingCenter.Send(this, "RefreshProfile");
                        await new DisplayAlertPopup(" ", "اطلاعات شما با موفقیت اصلاح شد", "بله متوجه شدم", "", 3).Show();
                        await Navigation.PopModalAsync(false);
                        return;
                    }
                }
                // A null response or Status false ends up here and unlocks the form for another
                // try, without an alert.
                StackAllPage.IsEnabled = true;
                ActivityIndicatorPage.IsVisible = false;
            }
        }

        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true suppresses the default back handling; the modal pop is started but
            // not awaited.
            Navigation.PopModalAsync(false);
            return true;
        }

    }
}
