/*
 * Runs a login page with three sign-in routes: username and password, a code from a Telegram bot,
 * and a mobile number confirmed by a six-digit code. Each route builds a JSUser whose fields are
 * encrypted with a fresh key from Lg.MakeRandom(8) and posts it through App.rcs.ClientPostAsync.
 * On success it stores InitKey, Token, GUID and LoggedIn in Application.Current.Properties, sets
 * App.XToken and replaces the main page. The routes share MobileInitKey and the failure counter
 * testlogincount, and they swap views by toggling visibility, which OnBackButtonPressed reads to
 * undo a route.
 */
using Newtonsoft.Json;
using TorriTec.Models;
using TorriTec.Popups;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TorriTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Counts failed attempts across all routes and resets to 0 on any success. Once it exceeds
        /// 10, meaning after the eleventh failure, each route shows a toast and returns before
        /// contacting the server.
        /// </summary>
        int testlogincount = 0;
        readonly LgC Lg = new LgC();
        readonly string initLabeltext = "لطفاً نام کاربری و رمز عبور را وارد نمائید";
        /// <summary>
        /// Holds the key of the latest request. The mobile verification step reuses it, so it must
        /// still hold the key sent with the number request when the code is typed.
        /// </summary>
        string MobileInitKey = "";
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = this;
            LabelLogin.Text = initLabeltext;
        }
        
        private async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            // If the mobile frame is showing with a number typed, the same button acts as the
            // mobile submit and hands over to OnLoginWithMobile.
            LabelError.IsVisible = false;
            // Check is mobile Entry box
            if (!string.IsNullOrEmpty(EntryMobile.Text) && FrameMobile.IsVisible == true)
            {
                OnLoginWithMobile(sender, e);
                return;
            }
            
            // Neither mobile nor telegram
            if (!string.IsNullOrEmpty(EntryUsername.Text) && !string.IsNullOrEmpty(EntryPassword.Text) && EntryUsername.Text.Trim() != "")
            {
                if (testlogincount > 10)
                {
                    DependencyService.Get<IToast>().Show("لطفاً بعد از چند ساعت دیگر امتحان نمائید");
                    return;
                }

                // Disabling the button keeps repeated taps from sending parallel requests while
                // the post is awaited.
                ButtonLogin.IsEnabled = false;
                this.IndicatorWait.IsVisible = true;

                // The same key encrypts both fields and is sent in plain as InitKey, so that the
                // response pairs with this key, which is saved on success.
                MobileInitKey = Lg.MakeRandom(8);
                JSUser user = new JSUser
                {
                    InitKey = MobileInitKey,
                    Username = Lg.EncryptData(EntryUsername.Text.Trim(), MobileInitKey),
                    Password = Lg.EncryptData( EntryPassword.Text, MobileInitKey)
                };

                var resp = await App.rcs.ClientPostAsync<JSUser, JSUserResponse>("login", user);
                // Only a reply carrying both Token and GUID counts as a finished login, and these
                // are the values persisted below.
                if (resp != null && resp.Status && !string.IsNullOrEmpty(resp.Token) && !string.IsNullOrEmpty(resp.GUID))
                {
                    testlogincount = 0;
                    Application.Current.Properties["InitKey"] = MobileInitKey;
                    Application.Current.Properties["Token"] = resp.Token;
                    Application.Current.Properties["GUID"] = resp.GUID;
                    Application.Current.Properties["LoggedIn"] = true;
                    // Properties are saved before the page switch, so the stored session is
                    // written before MainPage is built; App.XToken is then read back from the
                    // saved dictionary.
                    await Application.Current.SavePropertiesAsync();

                    App.XToken = (string)Application.Current.Properties["Token"];
                    Application.Current.MainPage = new MainPage();
                }
                else if (resp != null && resp.Status && !string.IsNullOrEmpty(resp.Mobile))
                {
                    EntryMobile.Text = resp.Mobile;
                    LabelError.IsVisible = false;

                    LabelLogin.Text = "لطفاً شماره موبایل تان که با 09 شروع می شود را به دقت وارد نمائید. سپس برای ادامه دکمه ورود را بزنید.";
                    FrameUsername.IsVisible = false;
                    FramePassword.IsVisible = false;
                    FrameTelegram.IsVisible = false;
                    ButtonTelegram.IsVisible = false;
                    ButtonMobile.IsVisible = false;
                    testlogincount = 0;

                    // This overwrites the text set a few lines above, so only the code prompt is
                    // shown.
                    LabelLogin.Text = "لطفاً کد دریافتی که از طریق پیامک برای شما ارسال شده است را در کادر پائین بنویسید.";
                    BoxVerify.IsVisible = true;
                    ButtonLogin.IsVisible = false;
                    FrameMobile.IsVisible = false;
                    TimerStart();
                }
                else
                {
                    testlogincount++;
                    LabelError.Text = "متاسفانه نام کاربری یا رمز عبور اشتباه است";
                    LabelError.IsVisible = true;
                    EntryPassword.Text = string.Empty;
                }
                // This still runs after a successful switch to MainPage; it only resets controls
                // on this page.
                this.IndicatorWait.IsVisible = false;
                ButtonLogin.IsEnabled = true;
            }
        }

        /// <summary>
        /// The first tap only reveals the Telegram entry, because EntryTelegram is usually empty
        /// then. A later tap with a code typed submits it.
        /// </summary>
        private async void OnLoginButtonTelegram(object sender, EventArgs e)
        {
            LabelError.IsVisible = false;
            LabelLogin.Text = "لطفاً عبارت \"نرم افزار\" یا \"software\" را عیناً به ربات " + App.TelegramBotName + " در تلگرام ارسال نموده و کد رمز را در اینجا وارد نمائید.";
            // Show telegram part

            FrameUsername.IsVisible = false;
            FramePassword.IsVisible = false;
            FrameTelegram.IsVisible = true;
            FrameMobile.IsVisible = false;
            ButtonLogin.IsVisible = false;
            ButtonMobile.IsVisible = false;
            if (!string.IsNullOrEmpty(EntryTelegram.Text) && EntryTelegram.Text.Trim() != "")
            {
                if (testlogincount > 10) 
                {
                    DependencyService.Get<IToast>().Show("لطفاً بعد از چند ساعت دیگر امتحان نمائید");
                    return; 
                }

                ButtonTelegram.IsEnabled = false;
                this.IndicatorWait.IsVisible = true;

                MobileInitKey = Lg.MakeRandom(8);
                // The fixed Username marks the request as a Telegram login, and the bot code
                // travels encrypted in Password.
                JSUser user = new JSUser
                {
                    InitKey = MobileInitKey,
                    Username = "TELEGRAMLOGIN",
                    Password = Lg.EncryptData(EntryTelegram.Text.Trim(), MobileInitKey)
                };
                var resp = await App.rcs.ClientPostAsync<JSUser, JSUserResponse>("login", user);
                if(resp != null && resp.Status && !string.IsNullOrEmpty(resp.Token) && !string.IsNullOrEmpty(resp.GUID))
                {
                    testlogincount = 0;
                    Application.Current.Properties["InitKey"] = MobileInitKey;
                    Application.Current.Properties["Token"] = resp.Token;
                    Application.Current.Properties["GUID"] = resp.GUID;
                    Application.Current.Properties["LoggedIn"] = true;
                    await Application.Current.SavePropertiesAsync();

                    App.XToken = (string)Application.Current.Properties["Token"];
                    Application.Current.MainPage = new MainPage();
                }
                else
                {
                    testlogincount++;
                    LabelError.Text = "متاسفانه کد وارد شده از ربات اشتباه است";
                    LabelError.IsVisible = true;
                    EntryTelegram.Text = string.Empty;
                }
                this.IndicatorWait.IsVisible = false;
                ButtonTelegram.IsEnabled = true;
            }

        }

        private async void OnLoginWithMobile(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(EntryMobile.Text) || EntryMobile.Text.Trim() == "") return;
            // Accepts exactly 11 characters starting with "09". For example, "09123456789" passes,
            // while "9123456789" (10 characters) or "08123456789" is rejected.
            if (EntryMobile.Text.Length != 11 || EntryMobile.Text[0] != '0' || EntryMobile.Text[1] != '9')
            {
                DependencyService.Get<IToast>().Show("لطفاً شماره موبایل را با دقت وارد نمائید");
                return;
            }

            if (testlogincount > 10)
            {
                DependencyService.Get<IToast>().Show("لطفاً بعد از چند ساعت دیگر امتحان نمائید");
                return;
            }

            // The user must confirm the displayed number. Declining returns before any key is made
            // or request sent.
            bool result = await new DisplayAlertPopup(" ", "آیا شماره موبایل " + Lg.ToFarsiNumber(EntryMobile.Text) + " به شما تعلق دارد و صحیح است ؟", "بلی", "خیر", 5).Show();
            if (result == false) return;

            ButtonLogin.IsEnabled = false;
            this.IndicatorWait.IsVisible = true;

            MobileInitKey = Lg.MakeRandom(8);
            // This is the first of two "loginmobile" posts. Password is empty here, and
            // OnEntryVerifyTextChanged later sends the same encrypted number with the code in
            // Password.
            JSUser umobile = new JSUser
            {
                InitKey = MobileInitKey,
                Username = Lg.EncryptData(EntryMobile.Text.Trim(), MobileInitKey),
                Password = ""
            };
            var resp = await App.rcs.ClientPostAsync<JSUser, JSUserResponse>("loginmobile", umobile);
            if (resp != null && resp.Status)
            {
                testlogincount = 0;
                LabelLogin.Text = "لطفاً کد دریافتی که از طریق پیامک برای شما ارسال شده است را در کادر پائین بنویسید.";
                BoxVerify.IsVisible = true;
                ButtonLogin.IsVisible = false;
                FrameMobile.IsVisible = false;
                // Each call starts its own independent countdown with a local TotalSec.
                TimerStart();
            }
            else
            {
                testlogincount++;
                LabelError.Text = "متاسفانه مشکلی برای ورود با شماره موبایل شما بوجود آمد. بعداً دوباره تست کنید";
                LabelError.IsVisible = true;
                // On failure the number is cleared, so the next tap of the login button falls
                // through to the username check instead of retrying the mobile route.
                EntryMobile.Text = string.Empty;
            }
            this.IndicatorWait.IsVisible = false;
            ButtonLogin.IsEnabled = true;

        }

        // Hide password, all and show mobile
        private void OnButtonMobile(object sender, EventArgs e)
        {
            // Clearing the other entries ensures that OnLoginButtonClicked takes the mobile branch
            // and that no stale Telegram code remains.
            EntryUsername.Text = "";
            EntryPassword.Text = "";
            EntryTelegram.Text = "";
            LabelError.IsVisible = false;

            LabelLogin.Text = "لطفاً شماره موبایل تان که با 09 شروع می شود را به دقت وارد نمائید. سپس برای ادامه دکمه ورود را بزنید.";
            FrameUsername.IsVisible = false;
            FramePassword.IsVisible = false;
            FrameTelegram.IsVisible = false;
            FrameMobile.IsVisible = true;
            ButtonLogin.IsVisible = true;
            ButtonTelegram.IsVisible = false;
            ButtonMobile.IsVisible = false;
        }

        /// <summary>
        /// Counts down 120 seconds, updating WaitLabelTime once a second. For example, after the
        /// first tick TotalSec is 119 and the label reads "01:59". Returning false at zero stops
        /// the timer, leaving "00:00", the value OnBackButtonPressed checks.
        /// </summary>
        private void TimerStart()
        {
            int minutes = 2;
            int seconds = 0;
            int TotalSec = (minutes * 60) + seconds;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (TotalSec == 0)
                {
                    return false;
                }
                else
                {
                    // The decrement and label update run together on the main thread, so TotalSec
                    // changes only there.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TotalSec--;
                        TimeSpan t = TimeSpan.FromSeconds(TotalSec);
                        WaitLabelTime.Text = string.Format("{0:00}:{1:00}", t.Minutes, t.Seconds);
                    });
                    return true;
                }

            });
        }

        /// <summary>
        /// Fires on every keystroke but acts only when exactly six characters are present and a key
        /// exists. Clearing the box at the end fires it again with empty text, which this check
        /// ignores.
        /// </summary>
        protected async void OnEntryVerifyTextChanged(object sender, EventArgs e)
        {
            
            // Throws InvalidCastException if the event comes from anything other than an XEntry.
            XEntry txtCode = (XEntry)sender;
            if (!string.IsNullOrEmpty(txtCode.Text) && txtCode.Text.Length == 6 && !string.IsNullOrEmpty(MobileInitKey))
            {
                LabelError.Text = "";

                // Reuses MobileInitKey and EntryMobile from the number request, so the number and
                // code are encrypted with the key from that step.
                JSUser verify = new JSUser
                {
                    InitKey = MobileInitKey,
                    Username = Lg.EncryptData(EntryMobile.Text.Trim(), MobileInitKey),
                    Password = Lg.EncryptData(txtCode.Text, MobileInitKey)
                };
                var resp = await App.rcs.ClientPostAsync<JSUser, JSUserResponse>("loginmobile", verify);
                if (resp != null && resp.Status)
                {
                    testlogincount = 0;
                    Application.Current.Properties["InitKey"] = MobileInitKey;
                    Application.Current.Properties["Token"] = resp.Token;
                    Application.Current.Properties["GUID"] = resp.GUID;
                    Application.Current.Properties["LoggedIn"] = true;
                    await Application.Current.SavePropertiesAsync();

                    App.XToken = (string)Application.Current.Properties["Token"];
                    Application.Current.MainPage = new MainPage();
                }
                else
                {
                    testlogincount++;
                    LabelError.Text = "متاسفانه کد وارد شده اشتباه است. لطفاً دقت نمائید کد صحیح را وارد کنید.";
                    LabelError.IsVisible = true;
                }

                txtCode.Text = "";
            }
        }

        /// <summary>
        /// Returning true consumes the back press, and returning false lets the platform handle it.
        /// Each branch restores the username and password view from one of the other routes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (FrameTelegram.IsVisible == true)
            {
                LabelError.IsVisible = false;
                EntryTelegram.Text = "";
                LabelLogin.Text = initLabeltext;
                FrameUsername.IsVisible = true;
                FramePassword.IsVisible = true;
                FrameTelegram.IsVisible = false;
                FrameMobile.IsVisible = false;
                ButtonLogin.IsVisible = true;
                ButtonMobile.IsVisible = true;
                return true;
            }
            else if (BoxVerify.IsVisible == true && this.WaitLabelTime.Text != "00:00")
            {
                return true;
            }
            else if (FrameMobile.IsVisible == true || (BoxVerify.IsVisible == true && this.WaitLabelTime.Text == "00:00"))
            {
                LabelError.IsVisible = false;
                EntryMobile.Text = "";

                LabelLogin.Text = initLabeltext;
                FrameUsername.IsVisible = true;
                FramePassword.IsVisible = true;
                FrameTelegram.IsVisible = false;
                FrameMobile.IsVisible = false;
                ButtonLogin.IsVisible = true;
                ButtonTelegram.IsVisible = true;
                ButtonMobile.IsVisible = true;
                BoxVerify.IsVisible = false;
                return true;
            }
            // The plain login view is showing, so default back handling applies.
            return false;
        }
    }
}
