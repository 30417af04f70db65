/*
 * Exercises the main product grid and the pages reached from its bottom bar by tapping, typing and
 * reading screen dumps from a Shop. Start gives each test a signed-in app launched a second time
 * and showing its first 20 products, and the caller disposes it. Search types a query, then waits
 * until the box text, the item count and the list of product codes have all changed. Codes pulls
 * four-digit product codes from the picture URLs in screen order, so results can be compared as
 * arrays. Until polls the screen for a condition wherever results arrive after the action has
 * returned.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace TorriTec.Tests
{
    /// <summary>The main page's product grid, search, group filter, pinned messages and the bottom-bar pages.</summary>
    public class MainPageTests
    {
        // A signed-in start: the second launch builds the main page at once, so it gets the version check's
        // pinned messages.
        static Shop Start()
        {
            // The Shop is handed to the caller, who disposes it with using.
            var shop = new Shop();
            shop.SignIn();
            shop.Launch();
            shop.Until(s => s.Contains("collectionView 20 items"));
            return shop;
        }

        // Types a query and waits for its answer (a list other than the one shown before).
        static string Search(Shop shop, string q, int count)
        {
            // The codes shown before typing are kept so the wait below can tell the new answer
            // from the old one.
            var before = string.Join(",", Codes(shop.Run("screen")));
            shop.Type("#SearchBarBox", q);
            // All three conditions are needed, because the box text and the count could already
            // hold on the old screen, for example when two queries in a row each return 7 items; a
            // query whose codes match the previous list in the same order never meets the
            // condition.
            return shop.Until(s => s.Contains("#SearchBarBox \"" + q + "\"") && s.Contains("collectionView " + count + " items") && string.Join(",", Codes(s)) != before);
        }

        /// <summary>
        /// Only thumbnail URLs of the form /pics/NNNNs.jpg count, one code per match in screen
        /// order; a screen without products gives an empty array.
        /// </summary>
        static string[] Codes(string screen) =>
            Regex.Matches(screen, @"/pics/(\d{4})s\.jpg").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void GridPagesOnBadgesSearchesAndOpensProduct()
        {
            using var shop = Start();
            var first = shop.Last;
            // At start the grid begins with product 1045 and shows the new and charge badges.
            Assert.Equal("1045", Codes(first)[0]);
            Assert.Contains("new192.png", first);
            Assert.Contains("charge192.png", first);
            Assert.DoesNotMatch(@"Label ""(\d\d|S|M|L|XL|فری سایز)""", first);   // sizes only with a search (or the setting)
            Assert.Contains("festival192.png", shop.Until(s => s.Contains("collectionView 40 items")));   // the next page as the list nears its end
            var screen = Search(shop, "قرمز-مانتو", 2);                // dash: and
            // Exactly two codes, 1025 then 1001, in that order.
            Assert.Equal(new[] { "1025", "1001" }, Codes(screen));
            Assert.Matches(@"Label ""(\d\d|S|M|L|XL|فری سایز)""", screen);   // with a search the sizes show
            // Taps the first LongPressImage line, which opens the product page.
            shop.Run("tap " + shop.Line("LongPressImage"));
            Assert.Contains("== ShopDetailPage", shop.Run("screen"));
            shop.Run("back");
            // The home button clears the box and brings back the first 20 products.
            shop.Tap("home72fill");
            shop.Until(s => s.Contains("#SearchBarBox \"\"") && s.Contains("collectionView 20 items"));
        }

        [Fact]
        public void QueryFormsCodesAndNotFound()
        {
            using var shop = Start();
            // a four-digit code searches at once
            shop.Type("#SearchBarBox", "1009");
            // Only half a second passes before the single-item result is awaited.
            shop.Run("wait 0.5");
            Assert.Equal(new[] { "1009" }, Codes(shop.Until(s => s.Contains("collectionView 1 items"))));
            // With the space as "or", the results come back as 1009 before 1001.
            Assert.Equal(new[] { "1009", "1001" }, Codes(Search(shop, "1001 1009", 2)));   // space: or
            Assert.Equal(6, Codes(Search(shop, "رنگ : قرمز", 6)).Length);
            // 1013, the finished code of the next test, is absent from the crepe results.
            Assert.DoesNotContain("1013", Search(shop, "جنس : کرپ", 7));
            Assert.Equal(7, Codes(Search(shop, "گروه : دامن", 7)).Length);
            // The same seven skirts sorted cheapest-first and dearest-first: the two arrays differ
            // in order but hold the same codes, as the sorted comparison shows.
            var cheap = Codes(Search(shop, "گروه : دامن ارزان ترین ها", 7));
            var dear = Codes(Search(shop, "گروه : دامن گران ترین ها", 7));
            Assert.NotEqual(cheap, dear);
            Assert.Equal(cheap.OrderBy(c => c), dear.OrderBy(c => c));
            // nothing found, and no finished product of that code: the not-found text, on the main page
            Search(shop, "zzzz", 0);
            shop.Until(s => s.Contains("یافت نشد"));
            // The empty answer shows page 1 of 2 of the main carousel and a hint listing the query
            // forms, with no toast.
            Assert.Contains("MainPageInto 1/2", shop.Last);
            Assert.Contains("رنگ : قرمز ، جنس : کرپ یا گروه :", shop.Last);
            Assert.DoesNotContain("[toast]", shop.Printed);
        }

        [Fact]
        public void FinishedCodeOffersTheNotifyPage()
        {
            using var shop = Start();
            shop.Type("#SearchBarBox", "1013");
            // A finished code brings a prompt instead of a result, and accepting it opens the
            // comments page for that code.
            shop.Until(s => s.Contains("کد 1013 تمام شده است"));
            shop.Tap("#ButtonAccept");
            var screen = shop.Run("screen");
            Assert.Contains("== CommentsPage", screen);
            Assert.Contains("کد : 1013", screen);
            shop.Run("back");
            // Back returns to the grid, which now shows only 1013.
            Assert.Equal(new[] { "1013" }, Codes(shop.Run("screen")));
        }

        [Fact]
        public void PullToRefreshReloadsTheSearch()
        {
            using var shop = Start();
            Search(shop, "گروه : دامن", 7);
            // Opening a product and coming back must not lose the search.
            shop.Tap("item 1/7");
            shop.Run("back");
            // A fresh screen dump is taken after returning, before the collection view's line is
            // looked up for the pull.
            shop.Run("screen");
            shop.Run("pull " + shop.Line("collectionView"));
            // After the pull the same seven items come back, with the query still in the box.
            var screen = shop.Until(s => s.Contains("collectionView 7 items"));
            Assert.Contains("#SearchBarBox \"گروه : دامن\"", screen);
        }

        [Fact]
        public void GroupFilterSearchesThePickedGroupAndCancelKeepsTheSearch()
        {
            using var shop = Start();
            var popup = shop.Tap("#SearchFilter");
            Assert.Contains("== XPickerPopup", popup);
            // The group picker offers 7 rows, and typing in its own search bar narrows them to 1.
            Assert.Contains("ListView#PopupList 7 rows", popup);
            popup = shop.Type("XSearchBar#SearchBarBox", "دامن");
            Assert.Contains("ListView#PopupList 1 rows", popup);
            shop.Tap("Label \"◼️ دامن\"");
            Assert.Equal(7, Codes(shop.Until(s => s.Contains("#SearchBarBox \"گروه : دامن\"") && s.Contains("collectionView 7 items"))).Length);
            shop.Tap("#SearchFilter");
            // Cancel closes the picker without changing the search.
            shop.Tap("#ButtonCancel");
            Assert.Contains("#SearchBarBox \"گروه : دامن\"", shop.Run("screen"));
        }

        [Fact]
        public void PinnedMessagesSearchOrOpenTheirPageAndHide()
        {
            using var shop = Start();
            // Waits for both pinned messages before either one is tapped.
            shop.Until(s => s.Contains("جشنواره پاییزه") && s.Contains("باشگاه مشتریان"));
            shop.Tap("Label \"جشنواره پاییزه");
            // The festival message runs a search for discounted products, 8 items, and removes
            // itself.
            var screen = shop.Until(s => s.Contains("collectionView 8 items"));
            Assert.Contains("#SearchBarBox \"تخفیف دار ها\"", screen);
            Assert.DoesNotContain("جشنواره پاییزه", screen);
            shop.Tap("Label \"باشگاه مشتریان");
            screen = shop.Run("screen");
            Assert.Contains("== AddPageContent", screen);
            // The club message opens AddPageContent with gotp=ClubPage shown; after back it is
            // gone.
            Assert.Contains("gotp=ClubPage", screen);
            shop.Run("back");
            Assert.DoesNotContain("باشگاه مشتریان", shop.Run("screen"));
            // next start: the festival one is hidden for today only, the club one (Mode 1) for good
            shop.Launch();
            shop.Until(s => s.Contains("collectionView 20 items"));
            // The one-second wait gives pinned messages time to appear before their absence is
            // asserted.
            Assert.DoesNotContain("StackLayoutPinnedMsg", shop.Run("wait 1"));
        }

        [Fact]
        public void SearchPageTilesAndSortsSearchOnTheMainPage()
        {
            using var shop = Start();
            var page = shop.Tap("searchbottom64.png");
            Assert.Contains("== SearchPageContent", page);
            Assert.Contains("WebView video", page);
            Assert.Contains("Label \"کرپ\"", page);
            page = shop.Run("pull " + shop.Line("#GridGroupBox"));
            // Pulling the group grid reloads seven tappable tiles, and no line of the dump starts
            // with "! ".
            Assert.Equal(7, Regex.Matches(page, @"StackLayout \(tap\)").Count);
            Assert.DoesNotContain("\n! ", page);
            // As in Row elsewhere, the tap goes to the line just above the colour's label.
            shop.Run("tap " + (shop.Line("Label \"قرمز\"") - 1));
            Assert.Equal(6, Codes(shop.Until(s => s.Contains("#SearchBarBox \"رنگ : قرمز\"") && s.Contains("collectionView 6 items"))).Length);
            shop.Tap("searchbottom64.png");
            // The filter tile and then the price-down tile return to the main page with the
            // dearest-first sort in the box.
            shop.Tap("filter72.png");
            shop.Tap("pricedown72.png");
            shop.Until(s => s.Contains("== MainPageContent") && s.Contains("#SearchBarBox \"گران ترین ها\""));
        }

        [Fact]
        public void AnnouncementsListGroupsWithDatesAndSearchTheCode()
        {
            using var shop = Start();
            var page = shop.Tap("elanat72.png");
            Assert.Contains("== ElanatPageContent", page);
            Assert.Contains("جدیدترین بروزرسانی ها", page);
            // Dates appear as a four-digit year starting 14, then a two-digit month and day.
            Assert.Matches(@"Label ""14\d\d/\d\d/\d\d""", page);
            // Takes the first announcement line about a code starting with 10 and extracts its
            // four digits; tapping it searches for that code.
            var line = page.Split('\n').First(l => l.Contains("- کد 10"));
            var code = Regex.Match(line, @"کد (\d{4})").Groups[1].Value;
            shop.Tap("- کد " + code);
            var screen = shop.Until(s => s.Contains("collectionView 1 items"));
            Assert.Contains("#SearchBarBox \"" + code + "\"", screen);
        }

        [Fact]
        public void BottomBarPagesMenuAndBackKeyOrder()
        {
            using var shop = Start();
            // The direct page's address carries a token= parameter.
            Assert.Contains("token=", shop.Tap("direct72.png"));
            Assert.Contains("== DirectPage", shop.Last);
            shop.Run("back");
            Assert.Contains("== CStarPageContent", shop.Tap("cstar72.png"));
            Assert.Contains("== AddPageContent", shop.Tap("addto72.png"));
            Assert.Contains("== ElanatPageContent", shop.Tap("elanat72.png"));
            // Back from the announcements goes straight to the main page, not to the bottom-bar
            // pages opened before it.
            Assert.Contains("== MainPageContent", shop.Run("back"));
            shop.Tap("menuicon72.png");
            // The menu icon turns the main carousel to page 2 of 2, and back returns it to 1 of 2.
            Assert.Contains("MainPageInto 2/2", shop.Run("screen"));
            Assert.Contains("MainPageInto 1/2", shop.Run("back"));
            Search(shop, "گروه : دامن", 7);
            shop.Run("hold " + shop.Line("LongPressImage"));
            Assert.Contains("#LongPressMenuLayer", shop.Run("screen"));
            // The first back closes only the long-press layer and keeps the search; the second
            // clears the search and brings back the first 20 products.
            Assert.DoesNotContain("#LongPressMenuLayer", shop.Run("back"));
            Assert.Contains("#SearchBarBox \"گروه : دامن\"", shop.Last);
            shop.Run("back");
            shop.Until(s => s.Contains("#SearchBarBox \"\"") && s.Contains("collectionView 20 items"));
        }
    }
}
