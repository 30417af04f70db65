/*
 * Drive the app's basket and checkout through the Shop harness, each test on its own Shop, which
 * the using statement disposes at the end. The helpers build on each other: AddShirt puts product
 * 1044 in the basket from the main grid, Basket brings up the basket page, Checkout signs in, adds
 * the shirt and fills the checkout form, and PayLink taps pay and reads the opened URL from the
 * printed log. Many taps hit a screen line found by shop.Line and moved by a fixed offset, so the
 * helpers depend on the order of lines on each screen. The expected amounts fit a unit price of
 * 189,000 toman, since two shirts sum to 378,000.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace TorriTec.Tests
{
    public class BasketTests
    {
        // Product 1044 from the grid, its size 40 (5 in stock) added to the basket, back on the main page.
        static string AddShirt(Shop shop)
        {
            // Waits for the thumbnail, and later for the stock label, so that the taps do not run
            // ahead of the screen.
            shop.Until(@"/pics/1044s\.jpg");
            shop.Tap(@"CachedImage .*/pics/1044s\.jpg");
            shop.Until(@"Label ""5 عدد""");
            // The size is tapped by position, as the line two above the stock label, so a change
            // in the detail page's line order moves this tap.
            shop.Run("tap " + (shop.Line(@"Label ""5 عدد""") - 2));
            // The add button is likewise found by position, as the line just above the one that
            // names addtocard96.
            shop.Run("tap " + (shop.Line("addtocard96") - 1));
            // Returns the main page's screen, where the first test reads the badge
            // NotifyBasketSum.
            return shop.Tap("back72");
        }

        /// <summary>
        /// Reuses the last screen when it already is the basket, so a caller already on the basket
        /// page does not open the flyout again.
        /// </summary>
        static string Basket(Shop shop) => shop.Last.Contains("== BasketPage") ? shop.Last : shop.Run("flyout");
        /// <summary>
        /// Taps the first line that is a tappable Frame and nothing else; the tests use this to
        /// raise a row's count by one.
        /// </summary>
        static string Plus(Shop shop) => shop.Tap(@"^\s*Frame \(tap\)$");
        /// <summary>
        /// Taps the line just below the row's count label, for example the line below Label "2
        /// عدد".
        /// </summary>
        static string Minus(Shop shop) => shop.Run("tap " + (shop.Line(@"^\s*Label ""\d+ عدد""$") + 1));

        // Signs in, adds the shirt and goes from the basket to checkout, where it fills in a recipient in Tabriz.
        static string Checkout(Shop shop)
        {
            shop.SignIn();
            AddShirt(shop);
            Basket(shop);
            shop.Tap("#ButtonOkFactor");
            shop.Type("#EntryNameFamily", "زهرا احمدی");
            shop.Type("#EntryMobile", "09141112233");
            // The province picker is answered by tapping a province and then a city by their text.
            shop.Tap("#PickerProvince");
            shop.Tap("آذربایجان شرقی");
            shop.Tap("تبریز");
            return shop.Type("#EntryAddress", "خیابان امام کوچه لاله پلاک ۱۲");
        }

        static string PayLink(Shop shop)
        {
            shop.Tap("#ButtonPay");
            // The pay button re-prices the basket, then saves the invoice: the browser opens after both answers.
            shop.Wait(() => shop.Printed.Contains("/Users/Pay.aspx"));
            // Takes the first [browser] line only, so a test that pays twice reads the later links
            // itself, as CheckoutSavesTheInvoiceAndOpensItsPayLink does.
            var m = Regex.Match(shop.Printed, @"\[browser\] (\S+/Users/Pay\.aspx\S+)");
            // On failure the assertion message is the whole printed log.
            Assert.True(m.Success, shop.Printed);
            return m.Groups[1].Value;
        }

        [Fact]
        public void BasketCountsWithinStockSavesAndOpensCheckout()
        {
            using var shop = new Shop();
            shop.SignIn();
            Assert.Contains(@"NotifyBasketSum ""1""", AddShirt(shop));
            var screen = Basket(shop);
            Assert.Contains(@"LabelBasketCount ""1 عدد کالا در 1 آیتم انتخاب شده است""", screen);
            // From 1, two increases and one decrease leave 2, and the sum 378,000 is 2 × 189,000.
            Plus(shop);
            Plus(shop);
            screen = Minus(shop);
            Assert.Contains(@"Label ""2 عدد""", screen);
            Assert.Contains(@"BasketSums ""جمع کل : 378,000 تومان""", screen);
            // the next start finds the phone's basket empty and loads the saved one
            shop.Launch();
            Assert.Contains(@"NotifyBasketSum ""2""", shop.Until("NotifyBasketSum"));
            screen = shop.Run("flyout");
            Assert.Contains(@"LabelBasketCount ""2 عدد کالا در 1 آیتم انتخاب شده است""", screen);
            // From the basket, tapping the product image opens its comments page, not the product
            // page.
            Assert.Contains("CommentsPage", shop.Tap(@"CachedImage .*/pics/1044s\.jpg"));
            shop.Tap("back72");
            Basket(shop);
            shop.Tap("#ButtonOkFactor");
            screen = shop.Until("BasketSumsFinal \"مبلغ");
            Assert.Contains("== BasketFinalPage", screen);
            // 413,000 is the 378,000 of goods plus 35,000, the amount that post pishtaz adds in
            // PricesFollowShippingAndDiscountAndTheCourierOnlyServesTabriz.
            Assert.Contains(@"BasketSumsFinal ""مبلغ قابل پرداخت : 413,000 تومان""", screen);
        }

        [Fact]
        public void BasketStopsAtStockClearsOnlyWhenConfirmedAndLooksUpProductsLeftOut()
        {
            using var shop = new Shop();
            shop.SignIn();
            AddShirt(shop);
            Basket(shop);
            // Five increases from 1 would reach 6, but the count stops at the 5 in stock.
            for (int i = 0; i < 5; i++)
                Plus(shop);
            Assert.Contains(@"LabelBasketCount ""5 عدد کالا در 1 آیتم انتخاب شده است""", shop.Last);
            // a product no longer in the shown list is looked up by its code
            shop.Run("flyout");
            // Searching 1045 narrows the list to one item, which is not 1044.
            shop.Type("#SearchBarBox", "1045");
            Assert.DoesNotContain("/pics/1044s.jpg", shop.Until("collectionView 1 items"));
            shop.Run("flyout");
            // The basket's image still opens 1044's details, looked up by its code.
            Assert.Contains(@"کد : 1044 (آوا)", shop.Tap(@"CachedImage .*/pics/1044s\.jpg"));
            shop.Tap("back72");
            Basket(shop);
            shop.Tap("#BasketTrash");
            Assert.Contains("آیا اطمینان دارید سبد خرید خالی شود؟", shop.Last);
            // Declining the confirmation keeps the one item.
            Assert.Contains("BasketDoLoop 1 items", shop.Tap(@"ButtonCancel ""خیر"""));
            shop.Tap("#BasketTrash");
            var screen = shop.Tap(@"ButtonAccept ""بلی""");
            Assert.Contains("سبد خرید شما خالی است", screen);
            shop.Tap("#ButtonOkFactor");
            // With the basket empty, checkout is refused with a toast and the page does not
            // change.
            Assert.Contains("[toast] لطفاً ابتدا محصولی را به سبد خرید خود اضافه نمائید", shop.Printed);
            shop.Launch();
            // After a relaunch there is no badge and the basket has no items, so the clearing was
            // saved.
            Assert.DoesNotContain("NotifyBasketSum", shop.Last);
            Assert.Contains("BasketDoLoop 0 items", shop.Run("flyout"));
        }

        [Fact]
        public void CheckoutSavesTheInvoiceAndOpensItsPayLink()
        {
            using var shop = new Shop();
            Checkout(shop);
            shop.Tap("#PickerNahvehErsal");
            var screen = shop.Tap("پیک موتوری");
            // The recipient is in Tabriz, so the courier is accepted: 189,000 + 25,000 = 214,000,
            // also written out in words.
            Assert.Contains(@"BasketPostal ""هزینه ارسال با پیک موتوری (فقط تبریز) : 25,000 تومان""", screen);
            Assert.Contains(@"BasketSumsFinal ""مبلغ قابل پرداخت : 214,000 تومان""", screen);
            Assert.Contains(@"BasketSumsFinalHorofi ""دویست و چهارده هزار تومان""", screen);
            var link = PayLink(shop);
            // The link carries fid and key and ends after the key.
            Assert.Matches(@"\?fid=\d+&key=\w+$", link);
            // Back from the browser unpaid, the user pays again: the same invoice's link opens.
            shop.Tap("#ButtonPay");
            // Waiting for a second mention keeps the comparison from running before the second
            // link is printed.
            shop.Wait(() => Regex.Matches(shop.Printed, "/Users/Pay.aspx").Count == 2);
            Assert.Equal(new[] { link, link }, Regex.Matches(shop.Printed, @"\[browser\] (\S+)").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void PayingReturnsToTheAppWithThanksAndTheReservedInvoice()
        {
            using var shop = new Shop();
            Checkout(shop);
            // Tapping the reserve option's text ticks its check box, which shows as [x].
            Assert.Contains("CheckBoxBasketRezerv [x]", shop.Tap("سفارش به صورت رزرو ثبت شود"));
            var url = PayLink(shop);
            var fid = Regex.Match(url, @"fid=(\d+)").Groups[1].Value;
            // Visit fetches the pay URL and gives back the app link, whose bsp=224000 is 189,000 +
            // 35,000 for post pishtaz.
            var link = shop.Visit(url);
            Assert.Equal("torritec://pay?retfromapp=1&fid=" + fid + "&bsp=224000", link);
            var screen = shop.Launch(link);
            Assert.Contains("فاکتور شماره " + fid + " به مبلغ 224000 تومان با موفقیت ایجاد گردید", screen);
            // Once the thanks alert is accepted, the invoice popup shows the invoice as reserved
            // and paid.
            shop.Tap("#ButtonAccept");
            screen = shop.Until("FactorPopupPage");
            Assert.Contains(@"Label ""فاکتور شماره : " + fid + @"""", screen);
            Assert.Contains(@"Label ""رزرو شد""", screen);
            Assert.Contains("پرداخت شده", screen);
        }

        [Fact]
        public void CheckoutFormChecksEachFieldAndPastedTextFillsIt()
        {
            using var shop = new Shop();
            shop.SignIn();
            AddShirt(shop);
            Basket(shop);
            shop.Tap("#ButtonOkFactor");
            // Taps pay, expects the given message on the screen and dismisses it, so each call
            // leaves the form as it was for the next field.
            void Alert(string text)
            {
                Assert.Contains(text, shop.Tap("#ButtonPay"));
                shop.Tap("#ButtonAccept");
            }
            // The fields are checked in a fixed order (mobile, then name, province, address and
            // postal code), and each Alert below expects the first field that still fails.
            Alert("لطفاً موبایل را به دقت وارد نمائید");
            shop.Tap("ورود سریع مشخصات گیرنده");
            // The pasted text fills mobile and postal code with Persian digits given back as
            // ASCII; the expected address keeps the rest, with the commas turned into " - " and
            // the number and code cut out, which leaves their words and doubled spaces.
            var screen = shop.Type("#EntryPasteAll", "تبریز، خیابان امام، کوچه لاله موبایل ۰۹۱۴۱۱۱۲۲۳۳ کدپستی 5166614321");
            Assert.Contains(@"EntryMobile ""09141112233""", screen);
            Assert.Contains(@"EntryPostalCode ""5166614321""", screen);
            Assert.Contains(@"EntryAddress ""تبریز - خیابان امام - کوچه لاله موبایل  کدپستی """, screen);
            Alert("لطفاً نام و نام خانوادگی را به دقت وارد نمائید");
            // A one-word name is refused and the two-word name below passes.
            shop.Type("#EntryNameFamily", "علی");
            Alert("لطفاً نام و نام خانوادگی را به دقت وارد نمائید");
            shop.Type("#EntryNameFamily", "علی رضایی");
            Alert("لطفاً استان را به دقت وارد نمائید");
            shop.Tap("#PickerProvince");
            shop.Tap("آذربایجان شرقی");
            shop.Tap("مراغه");
            shop.Type("#EntryAddress", "مراغه خیابان");
            // The two-word address is refused and the longer one below passes.
            Alert("لطفاً آدرس را به دقت وارد نمائید");
            shop.Type("#EntryAddress", "مراغه خیابان امام پلاک ۳");
            // A nine-digit postal code fails the ten-digit check.
            shop.Type("#EntryPostalCode", "516661432");
            Alert("لطفاً کدپستی ده رقمی را به دقت وارد نمائید");
            // No check let the payment through, so no browser opened.
            Assert.DoesNotContain("[browser]", shop.Printed);
        }

        [Fact]
        public void PricesFollowShippingAndDiscountAndTheCourierOnlyServesTabriz()
        {
            using var shop = new Shop();
            shop.SignIn();
            AddShirt(shop);
            Basket(shop);
            // One increase makes two shirts, which is 378,000.
            Plus(shop);
            // The user goes on once the basket shows the new sum (the basket is saved before checkout prices it).
            shop.Until("#BasketSums \"جمع کل : 378,000");
            shop.Tap("#ButtonOkFactor");
            shop.Until("BasketSumsFinal \"مبلغ");
            shop.Tap("#PickerNahvehErsal");
            // No city has been chosen in this test, so the courier is refused.
            Assert.Contains("امکان ارسال پیک موتوری فقط برای شهر تبریز وجود دارد", shop.Tap("پیک موتوری"));
            var screen = shop.Tap("#ButtonAccept");
            // Dismissing the alert puts shipping back to post pishtaz, and the amount is 378,000 +
            // 35,000 = 413,000.
            Assert.Contains(@"PickerNahvehErsal ""انتخاب نحوه ارسال"" = ""پست پیشتاز""", screen);
            Assert.Contains(@"BasketSumsFinal ""مبلغ قابل پرداخت : 413,000 تومان""", screen);
            shop.Tap("#ButtonDiscount");
            shop.Type("#EntryText", "NOCODE");
            Assert.Contains("کد تخفیف مورد قبول واقع نشد", shop.Tap("#ButtonAccept"));
            shop.Tap("#ButtonAccept");
            shop.Tap("#ButtonDiscount");
            // torri10 takes off 37,800, which is 10% of 378,000, so the amount is 378,000 − 37,800
            // + 35,000 = 375,200.
            shop.Type("#EntryText", "torri10");
            Assert.Contains("کد تخفیف مورد قبول واقع شد", shop.Tap("#ButtonAccept"));
            screen = shop.Tap("#ButtonAccept");
            Assert.Contains(@"BasketSums ""جمع مبلغ کل : 378,000 تومان""", screen);
            Assert.Contains(@"ButtonDiscount ""مبلغ تخفیف : 37,800 تومان""", screen);
            Assert.Contains(@"BasketSumsFinal ""مبلغ قابل پرداخت : 375,200 تومان""", screen);
            Assert.Contains(@"BasketSumsFinalHorofi ""سیصد و هفتاد و پنج هزار و دویست تومان""", screen);
        }

        [Fact]
        public void ServerCountsBelowTheBasketMarkRowsAndCloseCheckout()
        {
            using var shop = new Shop();
            Checkout(shop);
            PayLink(shop);
            // one of the five is sold; the phone still counts on five
            shop.Run("back");
            // Four increases from 1 ask for 5, one more than the 4 the server has left.
            for (int i = 0; i < 4; i++)
                Plus(shop);
            // Checkout is refused: the app stays on the basket, shows a toast and marks the row
            // with the 4 that remain.
            var screen = shop.Tap("#ButtonOkFactor");
            Assert.Contains("== BasketPage", screen);
            Assert.Contains("[toast] متاسفانه مشکلی در موجودی سبد خرید شما با سایت وجود دارد", shop.Printed);
            Assert.Contains(@"Label ""متاسفانه تعداد 4 عدد مانده است""", screen);
        }

        [Fact]
        public void ResellerIsPrefilledAndTheAddressBookSearchesAndFillsTheForm()
        {
            using var shop = new Shop();
            Checkout(shop);
            // Switching on reseller mode shows the sender fields, and the next checkout fills them
            // in again.
            shop.Tap("#SwitchIsHamkar");
            shop.Type("#EntrySenderName", "فروشگاه نمونه");
            shop.Type("#EntrySenderMobile", "09149998877");
            PayLink(shop);
            // After a relaunch and a new shirt, the checkout form comes back with the switch on
            // and the sender filled in.
            shop.Launch();
            AddShirt(shop);
            Basket(shop);
            var screen = shop.Tap("#ButtonOkFactor");
            Assert.Contains("SwitchIsHamkar [on]", screen);
            Assert.Contains(@"EntrySenderName ""فروشگاه نمونه""", screen);
            Assert.Contains(@"EntrySenderMobile ""09149998877""", screen);
            shop.Tap("ورود سریع مشخصات گیرنده");
            // The list of earlier customers shows the recipient from Checkout.
            shop.Tap("انتخاب از مشتریان قبلی");
            Assert.Contains(@"Label ""زهرا احمدی""", shop.Until("زهرا احمدی"));
            // No earlier recipient has this family name, so the empty message shows; wait 2 lets
            // two seconds pass before the result is awaited.
            shop.Type("#SearchBarBox", "رضایی");
            shop.Run("wait 2");
            Assert.Contains("متاسفانه موردی یافت نشد", shop.Until("موردی یافت نشد"));
            // A prefix of the mobile number finds Checkout's recipient.
            shop.Type("#SearchBarBox", "0914111");
            shop.Run("wait 2");
            shop.Until(@"Label ""زهرا احمدی""");
            // Choosing the recipient fills in the name, mobile, city and address.
            screen = shop.Tap(@"Label ""زهرا احمدی""");
            Assert.Contains(@"EntryNameFamily ""زهرا احمدی""", screen);
            Assert.Contains(@"EntryMobile ""09141112233""", screen);
            Assert.Contains(@"PickerCity ""انتخاب شهر"" = ""تبریز""", screen);
            Assert.Contains(@"EntryAddress ""خیابان امام کوچه لاله پلاک ۱۲""", screen);
        }
    }
}
