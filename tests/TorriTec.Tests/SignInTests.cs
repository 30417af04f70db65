/*
 * Drives the app through the Shop harness to check start-up, the update offer, the payment return
 * link, each sign-in form and sign-out, by asserting on the screen text each command returns and
 * on the stored properties.json. Most tests run commands on one Shop. A few use Phone instead,
 * which runs a separate ChildPhone process on the same server URL and storage directory.
 * PaidPurchaseLink and Encrypt call the backend directly to get a real pay return link, which
 * later launches replay. Sms reads back the latest six-digit code printed for a mobile number.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace TorriTec.Tests
{
    /// <summary>Start, version check, payment return link, sign-in and sign-out.</summary>
    public class SignInTests
    {
        [Fact]
        public void StoredSignInOpensMainPageWithBasketMenuAndProfile()
        {
            using var shop = new Shop();
            shop.SignIn();
            shop.Run("quit");
            // The file is read only after quit. The second half launches again on the same Dir, so
            // the main page must come from the stored sign-in and not from a new login.
            var props = File.ReadAllText(Path.Combine(shop.Dir, "properties.json"));
            Assert.Matches("\"LoggedIn\": true", props);
            // A stored token is exactly 32 lowercase hex characters.
            Assert.Matches("\"Token\": \"[0-9a-f]{32}\"", props);

            var screen = shop.Launch();
            Assert.Contains("== MainPageContent", screen);
            Assert.Contains("جشنواره پاییزه", screen);
            // flyout opens the basket, and back returns to the main page before the menu icon is
            // tapped.
            Assert.Contains("== BasketPage", shop.Run("flyout"));
            shop.Run("back");
            screen = shop.Tap("menuicon72");
            Assert.Contains("== MenuPageContent", screen);
            Assert.Contains("سلام سارا محمدی عزیز", screen);
            Assert.Contains("500,000 تومان", screen);
        }

        [Fact]
        public void NewerVersionDeclinedRunsOnAndPinnedMessagesReachMainPage()
        {
            // NewerVersion is passed as a function that rewrites the server's text; other tests
            // chain Replace calls onto it.
            using var shop = new Shop(Shop.NewerVersion);
            // With Force false, tap 6 declines the update, and the login form then takes the
            // username, the password and tap 9. In the theory below, the same index 6 is the
            // download button when Force is true.
            var first = Phone(shop, "tap 6", "type 5 sara", "type 8 sara12345", "tap 9");
            Assert.Contains("بروز رسانی نرم افزار", first);
            Assert.Contains("آخرین نسخه 1.11 از برنامه برای نصب آماده است", first);
            Assert.Contains("== MainPageContent", first);

            // A second process on the same Dir starts signed in, and neither run may open the
            // browser.
            var second = Phone(shop, "tap 6");
            Assert.Contains("== MainPageContent", second);
            Assert.Contains("جشنواره پاییزه", second);
            Assert.DoesNotContain("[browser]", first + second);
        }

        [Theory]
        [InlineData(false, "tap 4")]
        [InlineData(true, "tap 6")]
        public void DownloadOrForcedUpdateOpensLinkAndApkChooserThenQuits(bool force, string button)
        {
            // Only the Force value changes between the cases: false uses button 4 and true uses
            // button 6. Both must open the apk link and then the package chooser.
            using var shop = new Shop(s => Shop.NewerVersion(s).Replace("\"Force\": false", "\"Force\": " + (force ? "true" : "false")));
            var output = Phone(shop, button, "screen");
            Assert.Contains("[browser] " + shop.Url + "app/TorriTec-12.apk", output);
            Assert.Contains("[activity] android.intent.action.CHOOSER android.intent.action.GET_CONTENT application/vnd.android.package-archive", output);
            // Commands are echoed as "> command", so a missing "> screen" shows the process quit
            // before it reached that command.
            Assert.DoesNotContain("> screen", output);
        }

        [Fact]
        public void ForcedUpdateWithoutLinkAndFailedCheckLetTheAppRunOn()
        {
            using (var shop = new Shop(s => Shop.NewerVersion(s).Replace("\"Force\": false", "\"Force\": true").Replace("\"app/TorriTec-12.apk\"", "\"\"")))
            {
                var output = Phone(shop, "tap 6");
                Assert.Contains("بروز رسانی نرم افزار", output);
                // The login page follows the tap 6 echo directly, so a forced update with an empty
                // link neither opens a browser nor exits.
                Assert.Contains("> tap 6\n== LoginPage", output);
                Assert.DoesNotContain("[browser]", output);
            }
            // checkupgrade answers Status false: the mirror is tried, fails quietly, and nothing is shown
            using (var shop = new Shop(s => Regex.Replace(s, "\"Version\": \\{[^}]*\\}", "\"Version\": null")))
            {
                var output = Phone(shop, "screen");
                Assert.StartsWith("== LoginPage", output);
                Assert.DoesNotContain("Popup", output);
                // Once [popup] is stripped, any remaining "[" would mean some other bracketed
                // event, such as [browser], [toast] or [activity].
                Assert.DoesNotContain("[", output.Replace("[popup]", ""));
            }
        }

        [Fact]
        public void PaidPurchaseLinkShowsThanksThenTheInvoice()
        {
            using var shop = new Shop();
            // The purchase is made through backend calls before the app signs in, so the link
            // carries invoice 5001.
            var link = PaidPurchaseLink(shop);
            Assert.StartsWith("torritec://pay?retfromapp=1&fid=5001&bsp=", link);
            shop.SignIn();
            shop.Run("quit");
            var screen = shop.Launch(link);
            Assert.Contains("با تشکر از خرید شما", screen);
            Assert.Contains("فاکتور شماره 5001 به مبلغ", screen);
            // Accepting the thanks popup opens the invoice popup for the same number.
            screen = shop.Tap("#ButtonAccept");
            Assert.Contains("== FactorPopupPage", screen);
            Assert.Contains("5001", screen);
        }

        [Fact]
        public void UpdateOfferOverTheThanksTakesItsPlaceAndTheInvoiceStillOpens()
        {
            using var shop = new Shop(Shop.NewerVersion);
            var link = PaidPurchaseLink(shop);
            shop.Launch();
            // Cancelling the update offer clears the way, so the login has to be typed by hand
            // rather than done through SignIn.
            shop.Tap("#ButtonCancel");
            shop.Type("#EntryUsername", "sara");
            shop.Type("#EntryPassword", "sara12345");
            shop.Tap("#ButtonLogin");
            shop.Run("quit");
            shop.Launch(link);
            // The update offer appears over the thanks popup. Cancelling it must still lead to
            // invoice 5001.
            var screen = shop.Until("آخرین نسخه 1.11 از برنامه");
            Assert.Contains("#ButtonCancel \"بله متوجه شدم\"", screen);
            Assert.Contains("فاکتور شماره : 5001", shop.Tap("#ButtonCancel"));
        }

        [Fact]
        public void ReturnLinkRules()
        {
            using var shop = new Shop();
            var link = PaidPurchaseLink(shop);
            shop.SignIn();
            shop.Tap("menuicon72");
            shop.Tap("Label \"تنظیمات\"");
            // Turning this switch on changes the return path: accepting the thanks popup below
            // goes to the main page instead of the invoice.
            shop.Tap("#SwitchFactorNotShow");
            shop.Run("back");
            shop.Run("quit");

            shop.Launch(link);
            Assert.Contains("== MainPageContent", shop.Tap("#ButtonAccept"));
            shop.Run("quit");

            // A chargeid link reads its amount from bsp, here 50000.
            var screen = shop.Launch("torritec://pay?retfromapp=1&chargeid=301&bsp=50000");
            Assert.Contains("شارژ شماره 301 به مبلغ 50000 تومان", screen);
            shop.Run("quit");
            // retfromapp=1 with no fid or chargeid shows the payment-failed message.
            Assert.Contains("متاسفانه عملیات پرداخت موفقیت آمیز نبود", shop.Launch("torritec://pay?retfromapp=1"));
            shop.Run("quit");
            // Without retfromapp=1, the fid and bsp are ignored and the app opens straight on the
            // main page.
            screen = shop.Launch("torritec://pay?fid=5001&bsp=10");
            Assert.StartsWith("== MainPageContent", screen);
        }

        [Fact]
        public void WrongPasswordShowsErrorAndPastTenFailuresAToast()
        {
            using var shop = new Shop();
            shop.Launch();
            shop.Type("#EntryUsername", "sara");
            // Eleven wrong attempts each show the error and clear the password field, but print no
            // toast.
            for (int i = 0; i < 11; i++)
            {
                shop.Type("#EntryPassword", "wrong");
                var screen = shop.Tap("#ButtonLogin");
                Assert.Contains("#LabelError \"متاسفانه نام کاربری یا رمز عبور اشتباه است\"", screen);
                Assert.Contains("#EntryPassword \"\"", screen);
            }
            Assert.DoesNotContain("[toast]", shop.Printed);
            // The twelfth attempt is refused with the toast even though the password is right, and
            // the app stays on the login page.
            shop.Type("#EntryPassword", "sara12345");
            shop.Tap("#ButtonLogin");
            Assert.Contains("[toast] لطفاً بعد از چند ساعت دیگر امتحان نمائید", shop.Printed);
            Assert.Contains("== LoginPage", shop.Last);
        }

        [Fact]
        public void TwoStepSignInAsksForTheSmsCode()
        {
            using var shop = new Shop();
            var screen = shop.SignIn("reza", "reza12345");
            Assert.Matches("#WaitLabelTime \"(02:00|01:5\\d)\"", screen);   // the two minutes have begun
            Assert.Contains("#EntryVerify", screen);
            // back does not leave the verify form.
            Assert.Contains("#EntryVerify", shop.Run("back"));
            Assert.Contains("== MainPageContent", shop.Type("#EntryVerify", Sms(shop, "09147654321")));
            var props = File.ReadAllText(Path.Combine(shop.Dir, "properties.json"));
            // The stored InitKey is eight word characters, and the GUID is in 36-character
            // hyphenated form.
            Assert.Matches("\"InitKey\": \"\\w{8}\"", props);
            Assert.Matches("\"GUID\": \"[0-9a-f-]{36}\"", props);
        }

        [Fact]
        public void TelegramCodeSignsInAndAWrongOneShowsTheError()
        {
            using var shop = new Shop();
            shop.Launch();
            shop.Tap("#ButtonTelegram");
            shop.Type("#EntryTelegram", "111111");
            Assert.Contains("متاسفانه کد وارد شده از ربات اشتباه است", shop.Tap("#ButtonTelegram"));
            // The test server accepts this code, while 111111 above is rejected.
            shop.Type("#EntryTelegram", "735194");
            Assert.Contains("== MainPageContent", shop.Tap("#ButtonTelegram"));
        }

        [Fact]
        public void MobileSignInChecksTheNumberAndTheCode()
        {
            using var shop = new Shop();
            shop.Launch();
            shop.Tap("#ButtonMobile");
            // Ten digits are refused with a toast. The eleven-digit number then reaches a
            // confirmation that shows it in Persian digits.
            shop.Type("#EntryMobile", "0914123456");
            shop.Tap("#ButtonLogin");
            Assert.Contains("[toast] لطفاً شماره موبایل را با دقت وارد نمائید", shop.Printed);
            shop.Type("#EntryMobile", "09141234567");
            Assert.Contains("آیا شماره موبایل ۰۹۱۴۱۲۳۴۵۶۷ به شما تعلق دارد", shop.Tap("#ButtonLogin"));
            Assert.Contains("#WaitLabelTime", shop.Tap("#ButtonAccept"));
            var code = Sms(shop, "09141234567");
            // The wrong code is chosen so it can never equal the real one: 111111 if the real code
            // is 000000, otherwise 000000.
            Assert.Contains("متاسفانه کد وارد شده اشتباه است", shop.Type("#EntryVerify", code == "000000" ? "111111" : "000000"));
            Assert.Contains("== MainPageContent", shop.Type("#EntryVerify", code));
        }

        [Fact]
        public void BackKeyWalksTheLoginFormsBack()
        {
            using var shop = new Shop();
            shop.Launch();
            shop.Tap("#ButtonMobile");
            // Each back undoes one form: mobile returns to the username form, and telegram returns
            // to the password form, where the mobile button shows again.
            var screen = shop.Run("back");
            Assert.Contains("#EntryUsername", screen);
            Assert.DoesNotContain("#EntryMobile", screen);
            shop.Tap("#ButtonTelegram");
            screen = shop.Run("back");
            Assert.Contains("#EntryPassword", screen);
            Assert.DoesNotContain("#EntryTelegram", screen);
            Assert.Contains("#ButtonMobile", screen);
            // A back on the first login form ends the activity.
            shop.Run("back");
            Assert.Contains("[activity] finish", shop.Printed);
        }

        [Fact]
        public void LogOutFromTheMenuForgetsTheSignIn()
        {
            using var shop = new Shop();
            shop.SignIn();
            shop.Tap("menuicon72");
            shop.Tap("\"خروج از حساب\"");
            Assert.Contains("== LoginPage", shop.Tap("#ButtonLogOut"));
            shop.Run("quit");
            // The signed-out state is read only after quit.
            Assert.Matches("\"LoggedIn\": false", File.ReadAllText(Path.Combine(shop.Dir, "properties.json")));
            Assert.Contains("== LoginPage", shop.Launch());
        }

        [Fact]
        public void TokenTheServerRejectsSignsOut()
        {
            string props;
            using (var first = new Shop())
            {
                first.SignIn();
                first.Run("quit");
                props = File.ReadAllText(Path.Combine(first.Dir, "properties.json"));
            }
            // another server that never issued this token
            using var shop = new Shop();
            // The directory must exist before the copied properties are written into it.
            Directory.CreateDirectory(shop.Dir);
            File.WriteAllText(Path.Combine(shop.Dir, "properties.json"), props);
            Assert.Contains("== LoginPage", shop.Launch());
            // The app rejects the token the server does not know, falls back to the login page and
            // empties the stored token.
            Assert.Matches("\"Token\": \"\"", File.ReadAllText(Path.Combine(shop.Dir, "properties.json")));
        }

        /// <summary>
        /// Last takes the newest code when several have been sent to the number, and it throws if
        /// none has been printed.
        /// </summary>
        static string Sms(Shop shop, string mobile) =>
            Regex.Matches(shop.Printed, @"\[sms\] " + mobile + @": (\d{6})").Last().Groups[1].Value;

        static string Encrypt(string plain, string key)
        {
            // The AES key is the SHA-256 hash of key (32 bytes), and the CBC IV is its MD5 hash
            // (16 bytes). The same key therefore always gives the same IV, and equal plain texts
            // encrypt to equal base64 strings.
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), MD5.HashData(Encoding.UTF8.GetBytes(key)), PaddingMode.PKCS7));
        }

        /// <summary>sara buys one of 1001 through the backend's calls and pays: the pay page's return link.</summary>
        static string PaidPurchaseLink(Shop shop)
        {
            // Eight characters, the same form as the InitKey the app stores.
            const string k = "k1234567";
            // login is called with an empty token; the token it returns authorises every later
            // call.
            var token = shop.Call("login", $"{{\"InitKey\":\"{k}\",\"Username\":\"{Encrypt("sara", k)}\",\"Password\":\"{Encrypt("sara12345", k)}\"}}", "").GetProperty("Token").GetString();
            shop.Call("nahvehersalchange", "{\"ID\":1,\"Title\":\"\"}", token);
            // The shipping method is set first. basketfinal's SumPriceFinal is then passed on as
            // savefactor's SumPrice, and savefactor answers with the pay page Url.
            var final = shop.Call("basketfinal", "{\"BasketFItem\":{\"ItemCount\":1,\"SumCount\":1,\"SumAllPrice\":420000,\"BasketIDs\":\"102\",\"BasketCounts\":\"1\"}}", token).GetProperty("SumPriceFinal").GetInt64();
            var url = shop.Call("savefactor", "{\"Customer\":{\"NameFamily\":\"سارا محمدی\",\"Mobile\":\"09141234567\",\"ProvinceID\":1,\"CityID\":2,\"Address\":\"تبریز خیابان امام کوچه دوازده پلاک سه\",\"PostalCode\":\"\",\"StatusID\":0},"
                + "\"SenderMobile\":\"\",\"SenderNamefamily\":\"\",\"NahvehErsalID\":1,\"NahvehPardakhtID\":1,\"NahvehPardakhtKey\":\"BankMellat\",\"SumPrice\":" + final + ",\"FStatus\":\"\",\"RandomKey\":\"abcdefghijkl\"}", token).GetProperty("Url").GetString();
            // Visiting the pay page settles the payment and returns the app link it hands back.
            return shop.Visit(url);
        }

        // The phone run as its own process, as a user starts it, on the shop's server and storage.
        static string Phone(Shop shop, params string[] commands)
        {
            // The child process is disposed once its commands have run.
            using var phone = new ChildPhone(shop.Url, shop.Dir);
            return phone.Run(commands);
        }
    }
}
