using System.Text.RegularExpressions;
using Xunit;

namespace TorriTec.Tests
{
    /// <summary>The product detail page (ShopDetailPage) as a user opens it from the main grid.</summary>
    public class ProductDetailTests
    {
        // Signs in, searches the code on the main page and opens its product from the grid.
        static string Open(Shop shop, string code)
        {
            shop.SignIn();
            shop.Type("#SearchBarBox", code);
            shop.Run("wait 1");
            return Detail(shop);
        }

        // Taps the first product of the grid; the page builds its list off the main thread, so it may take a moment.
        static string Detail(Shop shop)
        {
            shop.Tap("LongPressImage");
            return shop.Until(s => s.Contains("== ShopDetailPage") && s.Contains("CollectionView#collectionView"));
        }

        // The line of the tappable Grid of the size with the given title, on the screen.
        static int SizeLine(string screen, string title)
        {
            var m = Regex.Match(screen, @"(\d+)\s+Grid \(tap\)\n\s*\d+\s+Label """ + Regex.Escape(title) + @"""\n");
            Assert.True(m.Success, "no size " + title + " on the screen:\n" + screen);
            return int.Parse(m.Groups[1].Value);
        }

        // The count of the chosen size, shown between its plus and minus buttons.
        static int Count(string screen) => int.Parse(Regex.Match(screen, @"plusw96\.png\n\s*\d+\s+Frame \(tap\)\n\s*\d+\s+Label ""(\d+) عدد""").Groups[1].Value);

        [Fact]
        public void DetailShowsSlidesTitleCodeBrandColourPricesAttributesAndSizesWithStock()
        {
            using var shop = new Shop();
            var screen = Open(shop, "1008");
            Assert.Contains("Label \"آوا.store.example\"", screen);
            Assert.Contains("CarouselView 4 items", screen);
            Assert.Contains("/pics/1008.jpg", screen);
            Assert.Contains("Label \"شومیز دکمه دار  🔍\" (tap)", screen);
            Assert.Contains("Label \"کد محصول : 1008 (آوا)\"", screen);
            Assert.Contains("Label \"رنگ : کرم\"", screen);
            Assert.Contains("Label \"قیمت : 680,000 تومان\"", screen);
            Assert.Contains("Label \"640,000 تومان\"", screen);
            Assert.Contains("Label \"جنس : لینن \"", screen);
            // Stock shows under a size only when it runs low (5 or fewer).
            Assert.Matches("Label \"38\"\\n.*Label \"5 عدد\"\\n", screen);
            Assert.Matches("Label \"42\"\\n.*Label \"1 عدد\"\\n", screen);
            Assert.Matches("Label \"46\"\\n.*Label \"\"\\n", screen);
            // The slides: the picture, the other picture, then the two videos played in a web view.
            screen = shop.Run("swipe " + shop.Line("CarouselView 4 items"));
            Assert.Contains("/pics/1008a.jpg", screen);
            shop.Run("swipe " + shop.Line("CarouselView 4 items"));
            screen = shop.Run("swipe " + shop.Line("CarouselView 4 items"));
            Assert.Matches("FullScreenEnabledWebView video \\S+/1008v2\\.mp4", screen);
            screen = shop.Run("swipe " + shop.Line("CarouselView 4 items") + " right");
            Assert.Matches("FullScreenEnabledWebView video \\S+/1008v\\.mp4", screen);
            // A tap on the attributes shows them all.
            screen = shop.Tap("Label \"جنس : لینن \"");
            Assert.Contains("شستشو : با آب سرد", screen);
        }

        [Fact]
        public void ChoosingASizeAndCountFillsTheBasketFlyoutAndBadge()
        {
            using var shop = new Shop();
            Open(shop, "1045");
            shop.Run("tap " + SizeLine(shop.Last, "38"));
            var screen = shop.Tap("Label \"افزودن به سبد خرید\"");
            Assert.Equal(1, Count(screen));
            shop.Tap("plusw96");
            shop.Tap("plusw96");
            screen = shop.Tap("minesw96");
            Assert.Equal(2, Count(screen));
            screen = shop.Run("back");
            Assert.Contains("Button#NotifyBasketSum \"2\"", screen);
            screen = shop.Run("flyout");
            Assert.Contains("#LabelBasketCount \"2 عدد کالا در 1 آیتم انتخاب شده است\"", screen);
            Assert.Contains("Label \"شلوار راسته\"", screen);
            Assert.Contains("#BasketSums \"جمع کل : 1,560,000 تومان\"", screen);
        }

        [Fact]
        public void CountStaysWithinStockAndTwelveAndOutOfStockSizesCannotBeChosen()
        {
            using var shop = new Shop();
            Open(shop, "1044");
            // Size 38 has no stock: tapping it offers nothing to add.
            var screen = shop.Run("tap " + SizeLine(shop.Last, "38"));
            Assert.DoesNotContain("افزودن به سبد خرید", screen);
            Assert.Contains("لطفاً سایز مورد نظر را انتخاب نمائید", screen);
            // Size 46 has 3: a fourth is refused.
            shop.Run("tap " + SizeLine(shop.Last, "46"));
            shop.Tap("Label \"افزودن به سبد خرید\"");
            for (int i = 0; i < 3; i++)
                screen = shop.Tap("plusw96");
            Assert.Equal(3, Count(screen));
            // Size 42 has 15: the basket takes at most 12, then asks to call.
            shop.Run("tap " + SizeLine(shop.Last, "42"));
            screen = shop.Tap("Label \"افزودن به سبد خرید\"");
            for (int i = 0; i < 12; i++)
                screen = shop.Tap("plusw96");
            Assert.Equal(12, Count(screen));
            Assert.Contains("[toast] برای خریدهای تعداد بالا با پشتیبانی تماس بگیرید", shop.Printed);
            // Minus goes down to none, and the size is offered to add again.
            shop.Run("tap " + SizeLine(shop.Last, "46"));
            for (int i = 0; i < 3; i++)
                screen = shop.Tap("minesw96");
            Assert.DoesNotContain("minesw96", screen);
            Assert.Contains("افزودن به سبد خرید", screen);
        }

        [Fact]
        public void TheListGoesOnToTheNextProductsAndLoadsTheNextPageAtItsEnd()
        {
            using var shop = new Shop();
            shop.SignIn();
            var screen = Detail(shop);
            // After the product opened (1045) come the next ones, up to the last page's 1001.
            int first = screen.IndexOf("کد محصول : 1045"), second = screen.IndexOf("item 2/"), next = screen.IndexOf("کد محصول : 1044");
            Assert.True(screen.IndexOf("item 1/") < first && first < second && second < next, screen);
            screen = shop.Run("screen");
            Assert.Contains("CollectionView#collectionView 44 items", screen);
            Assert.Contains("کد محصول : 1001 (تورینو)", screen);
        }

        [Fact]
        public void TappingTheTitleOrColourSearchesItOnTheMainPage()
        {
            using var shop = new Shop();
            Open(shop, "1045");
            var screen = shop.Tap("Label \"شلوار راسته  🔍\"");
            Assert.Contains("== MainPageContent", screen);
            Assert.Contains("XSearchBar#SearchBarBox \"شلوار-راسته\"", screen);
            shop.Run("wait 1");
            Detail(shop);
            screen = shop.Tap("Label \"رنگ : سبز\"");
            Assert.Contains("XSearchBar#SearchBarBox \"رنگ : سبز\"", screen);
        }

        [Fact]
        public void ZoomFullScreenPicturesAndNotifyMePage()
        {
            using var shop = new Shop();
            Open(shop, "1045");
            // A pinch on the picture opens it zoomed, once; back returns to the product.
            var screen = shop.Run("pinch " + shop.Line("CachedImage \\S+/pics/1045\\.jpg"));
            Assert.Contains("== ImageZoomPage", screen);
            Assert.Contains("/pics/1045.jpg", screen);
            Assert.Contains("== ShopDetailPage", shop.Run("back"));
            // The menu's first entry shows the pictures full screen.
            shop.Tap("sedot72");
            shop.Tap("مشاهده و بزرگنمائی تصویر");
            screen = shop.Run("screen");
            Assert.Contains("== FullScreenImagePage", screen);
            Assert.Contains("#PageTitle \"شلوار راسته\"", screen);
            Assert.Contains("CarouselView#ImagesCarousel 3 items", screen);
            screen = shop.Run("swipe " + shop.Line("ImagesCarousel"));
            Assert.Contains("/pics/1045a.jpg", screen);
            shop.Run("back");
            // The feedback page: its expander shows the attributes on a tap.
            screen = shop.Tap("📝 بازخوردها");
            Assert.Contains("== CommentsPage", screen);
            Assert.DoesNotContain("جنس : جین", screen);
            screen = shop.Tap("Label \"شلوار راسته\"");
            Assert.Contains("جنس : جین", screen);
        }

        [Fact]
        public void SearchingAFinishedCodeOffersTheNotifyMePage()
        {
            using var shop = new Shop();
            shop.SignIn();
            shop.Type("#SearchBarBox", "1013");
            var screen = shop.Run("wait 1");
            Assert.Contains("== DisplayAlertPopup", screen);
            Assert.Contains("1013", screen);
            screen = shop.Tap("بله مطلع کنید");
            Assert.Contains("== CommentsPage", screen);
            Assert.Contains("مانتو تابستانی", screen);
        }
    }
}
