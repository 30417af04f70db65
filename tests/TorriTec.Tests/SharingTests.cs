using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp;
using Xunit;

namespace TorriTec.Tests
{
    /// <summary>Sharing and saving products' pictures, and the long-press multi-selection of the main grid.</summary>
    public class SharingTests
    {
        const string Instagram = "ارسال به اینستاگرام";

        /// <summary>
        /// Saved and shared pictures land here, inside the temporary directory that Shop deletes on
        /// Dispose.
        /// </summary>
        static string Pictures(Shop shop) => Path.Combine(shop.Dir, "Pictures", "Galnolin");

        /// <summary>Signs in and waits until the grid shows its first page.</summary>
        static Shop SignedIn()
        {
            var shop = new Shop();
            shop.SignIn();
            // Waiting for twelve grid images keeps later Nth calls from running before the first
            // page has arrived.
            shop.Until(s => Regex.Matches(s, "LongPressImage").Count >= 12);
            return shop;
        }

        /// <summary>The line number of the n-th (1-based) line of the last screen that matches.</summary>
        static int Nth(Shop shop, string pattern, int n)
        {
            // Only numbered lines count. The number before the text is what tap and hold take, and
            // the pattern is matched against the text after it.
            var lines = shop.Last.Split('\n').Select(l => Regex.Match(l, @"^\s*(\d+) (.*)$")).Where(m => m.Success && Regex.IsMatch(m.Groups[2].Value, pattern)).ToList();
            Assert.True(lines.Count >= n, "fewer than " + n + " lines match " + pattern + ":\n" + shop.Last);
            // n is 1-based, so n = 3 takes the third matching line.
            return int.Parse(lines[n - 1].Groups[1].Value);
        }

        /// <summary>Opens the product's page from the grid and picks one entry of its share menu; gives what was printed meanwhile.</summary>
        static string FromMenu(Shop shop, string entry)
        {
            // The current length of Printed marks where this action's output starts.
            int from = shop.Printed.Length;
            // The product's page is opened only if it is not already showing, so one test can call
            // this several times in a row.
            if (!shop.Last.Contains("== ShopDetailPage"))
                shop.Tap("^\\s*LongPressImage");
            shop.Tap("sedot72");
            shop.Tap("^\\s*Label \"" + Regex.Escape(entry) + "\"");
            // The downloads run off the main thread: wait until the phone hands something on.
            shop.Wait(() => Regex.IsMatch(shop.Printed.Substring(from), @"\[(toast|share|browser|activity\] android)"));
            return shop.Printed.Substring(from);
        }

        /// <summary>
        /// Reads a JPEG's size from its header without decoding it, and returns width then height.
        /// </summary>
        static (int W, int H) JpegSize(string file)
        {
            var d = File.ReadAllBytes(file);
            Assert.True(d[0] == 0xFF && d[1] == 0xD8, file + " is no JPEG");
            // Each segment starts with 0xFF and a marker byte, followed by a big-endian length
            // that excludes the marker, so the next segment starts 2 + length bytes later.
            for (int i = 2; i + 8 < d.Length; i += 2 + (d[i + 2] << 8 | d[i + 3]))
                if (d[i + 1] >= 0xC0 && d[i + 1] <= 0xC2)
                    return ((d[i + 7] << 8) | d[i + 8], (d[i + 5] << 8) | d[i + 6]);
            throw new Xunit.Sdk.XunitException(file + " has no SOF");
        }

        [Fact]
        public void ProductPageCopiesSharesSendsAndOpens()
        {
            using var shop = SignedIn();
            shop.Tap("^\\s*LongPressImage");
            int from = shop.Printed.Length;
            // A tap on the price copies the product's details to the clipboard instead of opening
            // anything.
            shop.Tap("Label \"780,000 تومان\"");
            var copied = shop.Printed.Substring(from);
            Assert.Contains("[clipboard] 🔸 شلوار راسته", copied);
            Assert.Contains("[toast] مشخصات به حافظه کپی گردید", copied);

            // Each FromMenu call reopens the share menu on the same product page, so the entries
            // are tried in turn.
            var shared = FromMenu(shop, "اشتراک گذاری ...");
            Assert.Matches(@"\[share\] android.intent.action.SEND \*/\* 🔸 شلوار راسته.*کد : 1045.*قیمت : 780,000 تومان.* \S*Pictures/Galnolin/1045.jpg", shared);
            Assert.Matches(@"\[share\] android.intent.action.SEND_MULTIPLE \*/\* com.instagram.android 🔸 شلوار راسته.*1045.jpg", FromMenu(shop, "ارسال استوری به اینستاگرام"));
            Assert.Matches(@"\[share\] android.intent.action.SEND \*/\* org.telegram.messenger 🔸 شلوار راسته.*1045.jpg", FromMenu(shop, "ارسال پست به تلگرام"));
            Assert.Matches(@"\[share\] android.intent.action.SEND text/plain سلام دوست من.*" + Regex.Escape(shop.Url) + @"Searchshop.aspx\?SearchBox=1045", FromMenu(shop, "ارسال لینک به دوستان"));
            Assert.Contains("[browser] " + shop.Url + "Searchshop.aspx?SearchBox=1045", FromMenu(shop, "نمایش در مرورگر وب"));
            Assert.Contains("کد محصول : 1045", shop.Visit(shop.Url + "Searchshop.aspx?SearchBox=1045"));
            // The shared picture keeps the 600x750 size it was downloaded at.
            Assert.Equal((600, 750), JpegSize(Path.Combine(Pictures(shop), "1045.jpg")));
        }

        [Fact]
        public void InstagramPostTakesBackgroundTemplateAndHashtagsFromSettings()
        {
            using var shop = SignedIn();
            shop.Tap("menuicon72");
            shop.Tap("Label \"تنظیمات\"");
            shop.Run("wait 0.5");
            // Choosing this background makes the post picture get drawn over it.
            shop.Tap("CachedImage .*/pics/bg1.jpg");
            // The braces are placeholders in the post text. The title and price are filled in, as
            // the clipboard assertion below shows.
            shop.Type("#EditorMatnAkharShare", "{عنوان} به قیمت {قیمت}");
            // The hashtag text is split at spaces and each word gets a #, so two words give two
            // tags.
            shop.Type("#EditorHashtags", "حراج ویژه");
            shop.Run("back");
            shop.Run("back");

            var printed = FromMenu(shop, Instagram);
            Assert.Contains("[clipboard] شلوار راسته به قیمت 780,000  #حراج #ویژه", printed);
            Assert.Contains("[toast] متن پست به حافظه کپی گردید", printed);
            Assert.Contains("[activity] android.intent.action.VIEW market://details?id=com.instagram.android", printed);
            // The post picture is redrawn square over the background fetched beside the product's pictures.
            Assert.Equal((1000, 1000), JpegSize(Path.Combine(Pictures(shop), "1045.jpg")));
            Assert.True(File.Exists(Path.Combine(Pictures(shop), "bg1.jpg")));
        }

        [Fact]
        public void SavingRespectsTheNoSaveSwitches()
        {
            using var shop = SignedIn();
            shop.Type("#SearchBarBox", "1008");
            shop.Run("wait 1");
            // With the default settings only the pictures are saved, and no video.
            var saved = FromMenu(shop, "ذخیره مدیا در حافظه");
            Assert.Contains("[toast] مدیا در حافظه ذخیره گردید", saved);
            Assert.Contains("Galnolin/1008.jpg", saved);
            Assert.Contains("Galnolin/1008a.jpg", saved);
            Assert.DoesNotContain(".mp4", saved);

            shop.Run("back");
            shop.Tap("menuicon72");
            shop.Tap("Label \"تنظیمات\"");
            shop.Tap("#SwitchNoSaveChart");
            shop.Tap("#SwitchNoSaveClip");
            shop.Run("back");
            shop.Run("back");
            // The file is deleted first, so the later check shows that this save does not write it
            // again.
            File.Delete(Path.Combine(Pictures(shop), "1008a.jpg"));
            saved = FromMenu(shop, "ذخیره مدیا در حافظه");
            Assert.Contains("Galnolin/1008v.mp4", saved);
            Assert.Contains("Galnolin/1008v2.mp4", saved);
            Assert.DoesNotContain("1008a.jpg", saved);
            Assert.False(File.Exists(Path.Combine(Pictures(shop), "1008a.jpg")));
        }

        [Fact]
        public void LongPressSelectsAndPickingASizeFillsTheBasket()
        {
            using var shop = SignedIn();
            // Two holds start the selection. The third product is then added with a plain tap,
            // because a tap while selecting toggles.
            shop.Run("hold " + Nth(shop, "^\\s*LongPressImage", 1));
            shop.Run("hold " + Nth(shop, "^\\s*LongPressImage", 2));
            shop.Run("tap " + Nth(shop, "^\\s*LongPressImage", 3));
            Assert.Contains("Button \"3\"", shop.Last);
            // A tap while selecting removes a selected product; the later ones move up.
            shop.Run("tap " + Nth(shop, "^\\s*LongPressImage", 3));
            Assert.DoesNotContain("Button \"3\"", shop.Last);
            var menu = shop.Last.Substring(shop.Last.IndexOf("#CollectionViewLongPressMenu"));
            foreach (var entry in new[] { "پست به اینستاگرام", "استوری به اینستاگرام", "اشتراک گذاری ...", "حذف از لیست" })
                Assert.Contains("Label \"" + entry + "\"", menu);
            // 1045 has 36-42 (38 sold out), 1044 has 38-46: only 40 and 42 are in stock in both.
            var sizes = Regex.Matches(Regex.Split(menu, "\n\\s*\\d+ \\S")[0], "Label \"(\\d+)\"").Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "40", "42" }, sizes);

            // The count of matching lines is passed as n, so the last size-42 label on the screen
            // is tapped.
            var basket = shop.Run("tap " + Nth(shop, "^\\s*Label \"42\"$", Regex.Matches(shop.Last, "Label \"42\"\n").Count));
            Assert.Contains("[MainPage.Flyout]", basket);
            // One unit each of two products makes 2 units in 2 items.
            Assert.Contains("\"2 عدد کالا در 2 آیتم انتخاب شده است\"", basket);
            Assert.Contains("کد : 1045", basket);
            Assert.Contains("کد : 1044", basket);
            // Picking the size again keeps a count raised in the basket meanwhile.
            Assert.Contains("\"3 عدد کالا در 2 آیتم انتخاب شده است\"", shop.Tap(@"^\s*Frame \(tap\)$"));
            shop.Run("back");
            // Picking the same size again after back must not reset the count of 3 that was raised
            // in the basket.
            basket = shop.Run("tap " + Nth(shop, "^\\s*Label \"42\"$", Regex.Matches(shop.Last, "Label \"42\"\n").Count));
            Assert.Contains("\"3 عدد کالا در 2 آیتم انتخاب شده است\"", basket);
        }

        [Fact]
        public void SelectionStopsAtTenAndBackClearsIt()
        {
            using var shop = SignedIn();
            // Eleven holds go one past the limit, so the eleventh is expected to be refused.
            for (int i = 1; i <= 11; i++)
                shop.Run("hold " + Nth(shop, "^\\s*LongPressImage", i));
            Assert.Contains("Button \"10\"", shop.Last);
            Assert.DoesNotContain("Button \"11\"", shop.Last);
            shop.Run("back");
            // Back closes the menu layer and drops every selection badge.
            Assert.DoesNotContain("#LongPressMenuLayer", shop.Last);
            Assert.DoesNotContain("Button \"1\"", shop.Last);
        }

        [Fact]
        public void GroupPostIsA1000By1250JpegLaidOutByTheTable()
        {
            using var shop = SignedIn();
            shop.Run("hold " + Nth(shop, "^\\s*LongPressImage", 1));
            shop.Run("hold " + Nth(shop, "^\\s*LongPressImage", 2));
            int from = shop.Printed.Length;
            shop.Tap("^\\s*Label \"پست به اینستاگرام\"");
            var printed = shop.Printed.Substring(from);
            Assert.Contains("[clipboard] 🔸 شلوار راسته - کد : 1045 - قیمت : 780,000 تومان", printed);
            Assert.Contains("[activity] android.intent.action.VIEW market://details?id=com.instagram.android", printed);

            // Single fails if no group picture was written or if more than one exists.
            var group = Directory.GetFiles(Pictures(shop), "Group_*.jpg").Single();
            // The phone is asked to index the new file by its full path.
            Assert.Contains("MEDIA_SCANNER_SCAN_FILE file://" + group, printed);
            Assert.Equal((1000, 1250), JpegSize(group));
            using var bitmap = SKBitmap.Decode(group);
            Assert.Equal(1000, bitmap.Width);
            Assert.Equal(1250, bitmap.Height);
            // Two 600x750 pictures fit 500x625 in the halves {0,0,500,1250} and {500,0,500,1250}:
            // the first at the top, the second at the bottom, each in a white frame.
            bool Picture(int x, int y) => bitmap.GetPixel(x, y).Red is > 200 and < 250;
            Assert.True(Picture(250, 300));
            Assert.True(Picture(750, 940));
            // These two points fall in the empty quarters, so the pictures did not both land at
            // the same height.
            Assert.False(Picture(250, 940));
            Assert.False(Picture(750, 300));
        }
    }
}
