/*
 * Checks the side menu and every page behind it, driving the app through a Shop and reading files
 * in Shop.Dir to prove changes were stored and not merely shown. OpenMenu signs in before opening
 * the menu. Item taps one of the twelve numbered entries and, if the menu is still on screen,
 * waits half a second for the page to replace it. Two tests start a ChildPhone on the same data
 * folder, once against an unreachable address and once against a server offering a newer version,
 * and check that the app process ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace TorriTec.Tests
{
    /// <summary>The side menu and the pages it opens: profile, picture, password, settings, information.</summary>
    public class MenuTests
    {
        static string OpenMenu(Shop shop)
        {
            shop.SignIn();
            return shop.Tap("menuicon72");
        }

        // The menu opens its page after a short delay, which a busy machine may stretch.
        static string Item(Shop shop, int n)
        {
            // The trailing $ anchors the pattern at the end, so nothing may follow "n/12" on the
            // matched text.
            var screen = shop.Tap($"item {n}/12$");
            // While the menu is still shown, the screen half a second later is returned; otherwise
            // the tap's own screen is.
            return screen.Contains("== MenuPageContent") ? shop.Run("wait 0.5") : screen;
        }

        [Fact]
        public void MenuGreetsOpensEachPageAndATapOnTheBalanceRefreshesIt()
        {
            using var shop = new Shop();
            var menu = OpenMenu(shop);
            Assert.Contains("سلام سارا محمدی عزیز", menu);
            Assert.Contains("uprofile.png", menu);
            string[] pages = { "ChargePage", "FactorsPage", "BankPayPage", "ProfilePage", "ChangePasswordPage", "ContactUsPage",
                "AboutPage", "HelpPage", "UpgradePage", "PrizePage", "LogOutPage" };
            // Entries 2 to 12 open these pages in this order; entry 1 is checked at the end.
            for (int i = 0; i < pages.Length; i++)
            {
                // Both the expected text and the screen end with a space, so a page name must end
                // there and cannot pass as the prefix of a longer name, even when it is the last
                // thing in the dump.
                Assert.Contains("== " + pages[i] + " ", Item(shop, i + 2) + " ");
                Assert.Contains("== MenuPageContent", shop.Run("back"));
            }
            // Settings is reached by its grid tile rather than a numbered entry.
            Assert.Contains("== SettingsPage", shop.Tap("settings96g|Grid \\(tap\\)"));
            shop.Run("back");

            // A top-up paid in the browser shows once the balance is tapped.
            shop.Visit(shop.Call("chargelink", "{\"PayPrice\":500000,\"ChargePrice\":520000,\"BankKey\":\"BankSadad\"}").GetProperty("PayLink").GetString());
            Assert.Contains("500,000 تومان", shop.Last);
            Assert.Contains("1,020,000 تومان", shop.Tap("موجودی حساب"));

            // Entry 1 opens BasketPage, matched on the same dump line as the flyout.
            Assert.Matches("== BasketPage.*MainPage.Flyout", Item(shop, 1));
        }

        [Fact]
        public void WithoutAConnectionTheMenuShowsTheErrorViewWhoseButtonClosesTheApp()
        {
            using var shop = new Shop();
            shop.SignIn();
            // Port 1 on the loopback address gives an address where the connection fails; sharing
            // shop.Dir keeps the sign-in made above.
            using var phone = new ChildPhone("http://127.0.0.1:1/", shop.Dir);
            // The first tap accepts a dialog the child app shows at start.
            phone.Do("tap " + phone.Line("ButtonAccept"));
            var menu = phone.Do("tap " + phone.Line("menuicon72"));
            Assert.Contains("متاسفانه ارتباط اینترنتی شما با سرور برقرار نیست", menu);
            phone.Do("tap " + phone.Line("Button \"بستن اپلیکیشن\""));
            // Ended reports whether the child process has exited, and its output is added to the
            // failure message.
            Assert.True(phone.Ended, "the close button ends the app: " + phone.Output);
        }

        [Fact]
        public void ProfileIsLoadedCheckedSavedAndTheMenuGreetsTheNewName()
        {
            using var shop = new Shop();
            OpenMenu(shop);
            var page = Item(shop, 5);
            Assert.Contains("#EntryTelphone \"04133334444\"", page);
            Assert.Contains("#RadioButtonZan (o)", page);
            (string Entry, string Text, string Message)[] bad =
            {
                ("#EntryName", "سا", "لطفاً نام را به دقت وارد نمائید"),
                ("#EntrySurName", "محمدی‌محمدی‌محمدی‌محمدی", "لطفاً نام خانوادگی را به دقت وارد نمائید"),
                ("#EntryTelphone", "4133334444", "شماره تلفن را با پیش شماره"),
                ("#EntryMobile", "0914123456", "لطفاً موبایل را به دقت وارد نمائید"),
                ("#EntryEmail", "sara.mail.example", "لطفاً ایمیل را به دقت وارد نمائید"),
            };
            foreach (var (entry, text, message) in bad)
            {
                // The field's current value is read from the last screen before it is spoiled and
                // restored after the message is closed, so each case fails on its own field only.
                var old = Regex.Match(shop.Last, entry + " \"([^\"]*)\"").Groups[1].Value;
                shop.Type(entry, text);
                Assert.Contains(message, shop.Tap("#ButtonSaveProfile"));
                shop.Tap("#ButtonAccept");
                shop.Type(entry, old);
            }
            shop.Type("#EntryName", "سارینا");
            Assert.Contains("اطلاعات شما با موفقیت اصلاح شد", shop.Tap("#ButtonSaveProfile"));
            // Accepting the success message returns to the menu, whose greeting now uses the saved
            // name.
            Assert.Contains("سلام سارینا محمدی عزیز", shop.Tap("#ButtonAccept"));
            var again = Item(shop, 5);
            Assert.Contains("#EntryName \"سارینا\"", again);
            // The phone field, which was left untouched, keeps its loaded value.
            Assert.Contains("#EntryTelphone \"04133334444\"", again);
        }

        [Fact]
        public void PictureFromTheCameraOrGalleryIsCroppedSquareUploadedAndShownInTheMenu()
        {
            using var shop = new Shop();
            OpenMenu(shop);
            shop.Tap("Frame \\(tap\\)");
            shop.Tap("#ButtonGallery");
            // The first gallery attempt yields no picture and only a toast; the camera then
            // supplies one that is uploaded and shown in the menu.
            Assert.Contains("[toast] تصویری انتخاب نشد", shop.Printed);
            var menu = shop.Tap("#ButtonCamera");
            Assert.Contains("[toast] تصویر پروفایل شما با موفقیت تغییر کرد", shop.Printed);
            var url = Regex.Match(menu, @"CachedImage (http\S+/pics/avatar\S+)").Groups[1].Value;
            using (var http = new HttpClient())
            using (var bitmap = SkiaSharp.SKBitmap.Decode(http.GetByteArrayAsync(url).Result))
                Assert.Equal(bitmap.Width, bitmap.Height);
            shop.Tap("Frame \\(tap\\)");
            // This time the gallery returns to the menu with a new avatar URL, different from the
            // camera's.
            var after = shop.Tap("#ButtonGallery");
            Assert.Contains("CachedImage http", after);
            Assert.DoesNotContain(url, after);
            Assert.Contains("== MenuPageContent", after);
        }

        /// <summary>
        /// Fills the old, new and repeated password fields in that order and returns the screen
        /// after the change button.
        /// </summary>
        static string Change(Shop shop, string old, string password, string again)
        {
            shop.Type("#EntryOldPassword", old);
            shop.Type("#EntryNewPassword", password);
            shop.Type("#EntryReNewPassword", again);
            return shop.Tap("#ButtonChangePassword");
        }

        [Fact]
        public void PasswordChecksWrongOldPasswordAndChangeKeepsTheAppSignedIn()
        {
            using var shop = new Shop();
            OpenMenu(shop);
            Item(shop, 6);
            (string Old, string New, string Re, string Message)[] bad =
            {
                ("sara12345", "abcd", "abcd", "رمز عبور باید حداقل 5 حرفی باشد"),
                ("sara12345", "abcde1", "abcde2", "رمز جدید و تکرار آن باید عین هم باشند"),
                ("sara12345", "sara12345", "sara12345", "رمز جدید نباید با رمز قدیمی یکسان باشد"),
            };
            foreach (var (o, n, r, message) in bad)
            {
                Assert.Contains(message, Change(shop, o, n, r));
                shop.Tap("#ButtonAccept");
            }
            // A wrong current password clears the old-password field and reports through a toast
            // rather than a dialog.
            Assert.Contains("#EntryOldPassword \"\"", Change(shop, "wrong12", "newpass1", "newpass1"));
            Assert.Contains("[toast] رمز عبور فعلی اشتباه است", shop.Printed);

            var token = File.ReadAllText(Path.Combine(shop.Dir, "properties.json"));
            Assert.Contains("== MenuPageContent", Change(shop, "sara12345", "newpass1", "newpass1"));
            Assert.Contains("[toast] رمز عبور با موفقیت تغییر یافت", shop.Printed);
            // properties.json differs after the change, so the stored sign-in data was rewritten,
            // and the profile still loads with username sara.
            Assert.NotEqual(token, File.ReadAllText(Path.Combine(shop.Dir, "properties.json")));
            Assert.Contains("#EntryUsername \"sara\"", Item(shop, 5));
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            using var shop = new Shop();
            OpenMenu(shop);
            var page = shop.Tap("settings96g|Grid \\(tap\\)");
            // The defaults are NoSaveClip on, the share footer template and the bg2 background.
            Assert.Contains("#SwitchNoSaveClip [on]", page);
            Assert.Contains("🔸 کد : {کد}", page);
            Assert.Contains("CachedImage " + shop.Url + "pics/bg2.jpg", page);
            shop.Tap("#SwitchMoreInfo");
            shop.Tap("#SwitchNoSaveClip");
            // Turning Fast on also turns Go on, and turning Go off turns Fast off; Go is then
            // turned on alone, which ends with Go on and Fast off.
            Assert.Contains("#SwitchAddToBasketGo [on]", shop.Tap("#SwitchAddToBasketFast"));
            shop.Tap("#SwitchFactorNoDesc");
            Assert.Contains("#SwitchAddToBasketFast [off]", shop.Tap("#SwitchAddToBasketGo"));
            shop.Tap("#SwitchAddToBasketGo");
            // Taps the line above the bg2 picture, which selects the second of the four
            // backgrounds.
            shop.Run("tap " + (shop.Line("pics/bg2.jpg") - 1));
            shop.Type("#EditorMatnAkharShare", "{عنوان} {کد}");
            shop.Type("#EditorHashtags", "shop  #sale نو");
            // Leaving with back is enough for the settings to be stored and read back on
            // reopening.
            shop.Run("back");
            var again = shop.Tap("settings96g|Grid \\(tap\\)");
            foreach (var on in new[] { "SwitchMoreInfo [on]", "SwitchFactorNoDesc [on]", "SwitchAddToBasketGo [on]", "SwitchAddToBasketFast [off]", "SwitchNoSaveClip [off]" })
                Assert.Contains("#" + on, again);
            Assert.Contains("* item 2/4", again);
            Assert.Contains("#EditorMatnAkharShare \"{عنوان} {کد}\"", again);
            // The hashtags come back with the double space collapsed, each word carrying a single
            // #, and a leading space.
            Assert.Contains("#EditorHashtags \" #shop #sale #نو\"", again);
            // preferences.json holds the chosen background's file name and the switch values.
            var prefs = File.ReadAllText(Path.Combine(shop.Dir, "preferences.json"));
            Assert.Contains("\"SelectedBgInsta\": \"bg2.jpg\"", prefs);
            Assert.Contains("\"SwitchNoSaveClip\": true", prefs);
        }

        [Fact]
        public void InformationPagesCallShowHelpCheckUpgradeAndShareTheInvite()
        {
            using var shop = new Shop();
            OpenMenu(shop);
            Item(shop, 7);
            shop.Tap("#ButtonTel");
            // The call button starts a VIEW intent with a tel: URI.
            Assert.Contains("[activity] android.intent.action.VIEW tel:04135550000", shop.Printed);
            shop.Run("back");
            Assert.Contains("1.10", Item(shop, 8));
            shop.Tap("Button \"اطلاعات بیشتر\"");
            Assert.Contains("[browser] " + shop.Url + "Rules.aspx", shop.Printed);
            // The rules page served by the shop's site contains the word for rules.
            Assert.Contains("قوانین", shop.Visit(shop.Url + "Rules.aspx"));
            shop.Run("back");
            Assert.Contains("WebView#HelpWebView html \"<h2>آموزش و راهنما", Item(shop, 9));
            shop.Run("back");
            // A default Shop reports the app as up to date.
            Assert.Contains("برنامه بروز است", Item(shop, 10));
            shop.Run("back");
            Item(shop, 11);
            shop.Tap("#ButtonShare");
            Assert.Matches("\\[share\\] .*text/plain سلام دوست من", shop.Printed);
        }

        [Fact]
        public void ANewerVersionIsOfferedAndItsDownloadOpensAndEndsTheApp()
        {
            // Shop.NewerVersion makes the server offer a newer app, and the ChildPhone runs
            // against that server and data folder.
            using var shop = new Shop(Shop.NewerVersion);
            using var phone = new ChildPhone(shop.Url, shop.Dir);
            // Dismiss clears the start dialogs, and signing in is then done by typing into fields
            // found by their line.
            phone.Dismiss();
            phone.Do("type " + phone.Line("#EntryUsername") + " sara");
            phone.Do("type " + phone.Line("#EntryPassword") + " sara12345");
            phone.Do("tap " + phone.Line("#ButtonLogin"));
            phone.Dismiss();
            phone.Do("tap " + phone.Line("menuicon72"));
            var page = phone.Do("tap " + phone.Line("item 10/12$"));
            Assert.Contains("نسخه فعلی شما 1.10 می باشد", page);
            phone.Do("tap " + phone.Line("#ButtonDownload"));
            // The download opens the apk's URL in the browser, the server answers it with content,
            // and the app process ends.
            Assert.Contains("[browser] " + shop.Url + "app/TorriTec-12.apk", phone.Output);
            Assert.NotEmpty(shop.Visit(shop.Url + "app/TorriTec-12.apk"));
            Assert.True(phone.Ended);
        }
    }
}
