/*
 * Drives the shop app's purchase-invoice screens end to end. Orders are placed straight through
 * the server API, and the tests then check what the list and detail pages show against what the
 * server stores. Order prices a basket with basketfinal and passes that total to savefactor, so
 * invoices exist before OpenInvoices reaches the list through the side menu. Edit, Row and Invoice
 * hold the repeated steps: a prompt filled wrong and then right, a tap on a picker row by its
 * label, and a read-back of one invoice. Each test owns a fresh Shop, and here its first order
 * becomes invoice 5001.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace TorriTec.Tests
{
    public class InvoicesTests
    {
        /// <summary>Orders one line of size spid (product 1001) to Tabriz by post, paying at Mellat; fstatus "1" reserves it.</summary>
        static void Order(Shop shop, string spids, string counts, string fstatus)
        {
            // Product ids and counts travel as two comma-separated strings paired by position, so
            // "101,102" with "1,2" means one of 101 and two of 102.
            var basket = "{\"BasketFItem\":{\"BasketIDs\":\"" + spids + "\",\"BasketCounts\":\"" + counts + "\"}}";
            // The final sum comes back from the server and is sent on as SumPrice, so the saved
            // invoice carries the server's own total rather than one computed here.
            long sum = shop.Call("basketfinal", basket).GetProperty("SumPriceFinal").GetInt64();
            // Every order uses the same customer, shipping id 1 and payment id 1 with key
            // BankMellat; a fresh Guid for RandomKey gives each call its own key, even for the ten
            // identical orders of the first test.
            var r = shop.Call("savefactor", "{\"Customer\":{\"NameFamily\":\"سارا احمدی\",\"Mobile\":\"09141234567\",\"ProvinceID\":1,\"CityID\":2," +
                "\"Address\":\"خیابان امام کوچه گلها پلاک 12\",\"PostalCode\":\"5135612345\"},\"NahvehErsalID\":1,\"NahvehPardakhtID\":1," +
                "\"NahvehPardakhtKey\":\"BankMellat\",\"SumPrice\":" + sum + ",\"FStatus\":\"" + fstatus + "\",\"RandomKey\":\"" + System.Guid.NewGuid() + "\"}");
            // A failed save stops the test here, before any screen is checked.
            Assert.True(r.GetProperty("Status").GetBoolean());
        }

        /// <summary>Taps the row (of a picker's list) whose label is the text.</summary>
        // A field of the invoice edited in its prompt: a wrong value's error, closed, then the right value shown.
        static void Edit(Shop shop, string field, string wrong, string error, string right)
        {
            // Tap treats its argument as a pattern, as the escaped parentheses further down show,
            // so a field label with pattern characters would need escaping.
            shop.Tap(field);
            shop.Type("#EntryText", wrong);
            Assert.Contains(error, shop.Tap("#ButtonAccept"));
            // The first accept must raise the given error; this second accept dismisses that
            // message before the prompt is opened again.
            shop.Tap("#ButtonAccept");
            shop.Tap(field);
            shop.Type("#EntryText", right);
            // Success is judged by the detail line reading the field label, a space, then the new
            // value.
            Assert.Contains(field + " " + right, shop.Tap("#ButtonAccept"));
        }

        /// <summary>
        /// Finds the screen line holding the label and taps the line just above it, then returns
        /// the screen after the tap.
        /// </summary>
        static string Row(Shop shop, string text) => shop.Run("tap " + (shop.Line("Label \"" + text + "\"") - 1));

        static string OpenInvoices(Shop shop)
        {
            // The invoice list is reached only through the side menu: the menu icon first, then
            // the menu's invoices entry.
            shop.Tap("ImageButton resource TorriTec.Images.menuicon72");
            return shop.Tap("Label \"فاکتورهای خرید من\"");
        }

        /// <summary>
        /// Asks the factors call for one invoice by id, with an empty query, RowNumber 1 and
        /// StatusID 0, and returns the first element of Items; if no invoice comes back, the
        /// indexer fails instead of returning empty.
        /// </summary>
        static JsonElement Invoice(Shop shop, int fid) =>
            shop.Call("factors", "{\"Q\":\"\",\"RowNumber\":1,\"FactorID\":" + fid + ",\"StatusID\":0}").GetProperty("Items")[0];

        [Fact]
        public void InvoicesListShowsTotalsPagesToTheEndFiltersSearchesAndOpensAnInvoice()
        {
            using var shop = new Shop();
            shop.SignIn();
            // Ten one-line orders left unreserved ("0") and one two-line order that is reserved
            // give 11 invoices holding 12 items, the counts the header shows below.
            for (int i = 0; i < 10; i++)
                Order(shop, "102", "1", "0");
            Order(shop, "101,102", "1,1", "1");

            var screen = OpenInvoices(shop);
            Assert.Contains("#LabelCountOfFactors \"11\"", screen);
            Assert.Contains("#LabelSumOfFactors \"12\"", screen);
            Assert.Contains("#LabelSumOfPriceT \"5,425\"", screen);
            // A page holds ten invoices, newest first, so 5011 heads the list and 5001 is still
            // off it.
            Assert.Contains("FactorListDoLoop 10 items", screen);
            Assert.Contains("📜 فاکتور شماره 5011", screen);
            // the list shown to its end asks for page 2, which holds the last invoice, then for page 3, which ends paging
            screen = shop.Run("screen");
            Assert.Contains("FactorListDoLoop 11 items", screen);
            Assert.Contains("📜 فاکتور شماره 5001", screen);
            // A third screen leaves the count at 11 with no load-more spinner running, which shows
            // that paging stopped after the empty page.
            screen = shop.Run("screen");
            Assert.Contains("FactorListDoLoop 11 items", screen);
            Assert.DoesNotContain("activityLoadmore running", screen);

            // the status filter: reserved ones only, with their own totals; then cancelled ones: none
            shop.Tap("#SearchFilter");
            // The header totals are recomputed for the filtered set: the one reserved invoice and
            // its two lines.
            screen = Row(shop, "◼️ رزرو شده ها");
            Assert.Contains("FactorListDoLoop 1 items", screen);
            Assert.Contains("#LabelCountOfFactors \"1\"", screen);
            Assert.Contains("#LabelSumOfFactors \"2\"", screen);
            shop.Tap("#SearchFilter");
            screen = Row(shop, "◼️ باطل شده ها");
            Assert.Contains("FactorListDoLoop 0 items", screen);
            Assert.Contains("#labelNotFind \"متاسفانه موردی یافت نشد\"", screen);
            shop.Tap("#SearchFilter");
            Row(shop, "◼️ کل فاکتورها");

            // the search box: an invoice number, about 2 s after the last key
            shop.Type("#SearchBarBox", "5004");
            // Waiting 2.5 s covers the roughly 2 s pause after the last keystroke before the
            // search runs.
            screen = shop.Run("wait 2.5");
            Assert.Contains("FactorListDoLoop 1 items", screen);
            Assert.Contains("📜 فاکتور شماره 5004", screen);
            Assert.Contains("#LabelCountOfFactors \"1\"", screen);

            // Tapping the only row opens the invoice popup, together with a toast whose text
            // begins with a hint about editing.
            screen = shop.Tap("item 1/1");
            Assert.Contains("== FactorPopupPage", screen);
            Assert.Contains("فاکتور شماره : 5004", screen);
            Assert.Contains("[toast] برای ویرایش مشخصات", shop.Printed);
        }

        [Fact]
        public void InvoiceDetailEditsRecipientStatusAndSizeWithTheFormsChecks()
        {
            using var shop = new Shop();
            shop.SignIn();
            // Both basket ids turn out to be sizes of product 1001, so invoice 5001 gets two lines
            // of that product, in sizes 36 and 38.
            Order(shop, "101,102", "1,2", "0");
            OpenInvoices(shop);
            var screen = shop.Tap("item 1/1");
            Assert.Contains("CachedImage " + shop.Url + "pics/1001s.jpg (tap)", screen);
            Assert.Contains("کد 1001 تعداد 1 عدد 36", screen);
            Assert.Contains("کد 1001 تعداد 2 عدد 38", screen);
            // The payable amount, 1,295,000, is 35,000 above the 1,260,000 total.
            Assert.Contains("\"جمع کل : 1,260,000 تومان\"", screen);
            Assert.Contains("#LblSumPrice \"مبلغ پرداختی : 1,295,000 تومان\"", screen);
            Assert.Contains("\"نحوه ارسال : پست پیشتاز\"", screen);
            Assert.Contains("\"پرداخت اینترنتی بانک ملت\"", screen);
            Assert.Contains("\"درحال بررسی\" (tap)", screen);

            // name: 5 to 30 letters
            Edit(shop, "خریدار :", "abc", "لطفاً نام و نام خانوادگی را به دقت وارد نمائید!", "Mina Karimi");
            // mobile: 09 and nine digits
            Edit(shop, "موبایل :", "0912", "لطفاً موبایل را به دقت وارد نمائید!", "09127654321");
            // postal code: ten digits
            Edit(shop, "کدپستی :", "12345", "لطفاً کدپستی ده رقمی را به دقت وارد نمائید!", "1234567890");
            // address: province, city, then at least 16 letters
            shop.Tap("آدرس :");
            // The address prompt chains a province picker, a city picker and a text entry; Tehran
            // is picked in both pickers for this failing try.
            Row(shop, "تهران");
            Row(shop, "تهران");
            shop.Type("#EntryText", "short");
            Assert.Contains("لطفاً آدرس را به دقت وارد نمائید!", shop.Tap("#ButtonAccept"));
            // Closes the address error, after which the prompt is started over with another
            // province and city.
            shop.Tap("#ButtonAccept");
            shop.Tap("آدرس :");
            Row(shop, "آذربایجان شرقی");
            Row(shop, "تبریز");
            shop.Type("#EntryText", "Valiasr street alley 5 no 7");
            // The saved address joins province, city and the typed text with single spaces.
            Assert.Contains("آدرس : آذربایجان شرقی تبریز Valiasr street alley 5 no 7", shop.Tap("#ButtonAccept"));
            // status: reserve it
            shop.Tap("\"درحال بررسی\" \\(tap\\)");
            Assert.Contains("\"رزرو شد\" (tap)", shop.Tap("#ButtonselectB"));

            // Every edit is read back from the server, so the screen text alone cannot pass;
            // StatusID 1 matches the reservation just made.
            var inv = Invoice(shop, 5001);
            Assert.Equal("Mina Karimi", inv.GetProperty("NameFamily").GetString());
            Assert.Equal("09127654321", inv.GetProperty("Mobile").GetString());
            Assert.Equal("1234567890", inv.GetProperty("PostalCode").GetString());
            Assert.Equal("آذربایجان شرقی تبریز Valiasr street alley 5 no 7", inv.GetProperty("Address").GetString());
            Assert.Equal(1, inv.GetProperty("StatusID").GetInt32());

            // a line's size: the sizes in stock (40 has none), the current one marked; 36 -> 42
            screen = shop.Tap("کد 1001 تعداد 1 عدد 36");
            Assert.Contains("== EditFactorDetPopup", screen);
            Assert.DoesNotContain("Label \"40\"", screen);
            shop.Tap("Label \"42\"");
            // The first accept confirms with a success message; the second closes it and shows the
            // line with its new size.
            Assert.Contains("موفقیت آمیز", shop.Tap("#ButtonAccept"));
            screen = shop.Tap("#ButtonAccept");
            Assert.Contains("کد 1001 تعداد 1 عدد 42", screen);
            // SizeSt is compared as raw JSON, so the quoted "42" requires the size to be stored as
            // a string.
            Assert.Contains("\"42\"", Invoice(shop, 5001).GetProperty("FactorDetItems")[0].GetProperty("SizeSt").GetRawText());

            // the tracking code is empty until the invoice is posted: nothing is copied or opened
            shop.Tap("کدرهگیری پستی");
            // Printed gathers the app's clipboard writes and browser opens, so their absence shows
            // the empty code did nothing.
            Assert.DoesNotContain("[clipboard]", shop.Printed);
            Assert.DoesNotContain("[browser]", shop.Printed);

            // a line's picture full screen
            screen = shop.Tap("CachedImage .*1001s.jpg");
            Assert.Contains("== FullScreenImagePage", screen);
        }

        [Fact]
        public void StatusFilterFindsMovedOnInvoicesAndThePostedOneCopiesItsTrackingCodeAndOpensThePostPage()
        {
            // mina's earlier invoices in the seed, moved on by the shop's staff: 5000 packing, 4999 posted, 4998 cancelled
            using var shop = new Shop();
            // Signs in as the seeded user mina, whose three invoices appear without any order
            // being placed here.
            shop.SignIn("mina", "mina12345");
            Assert.Contains("FactorListDoLoop 3 items", OpenInvoices(shop));
            shop.Tap("#SearchFilter");
            // Each status entry in the picker returns exactly one of the three seeded invoices.
            var screen = Row(shop, "◼️ درحال بسته بندی ها");
            Assert.Contains("FactorListDoLoop 1 items", screen);
            Assert.Contains("📜 فاکتور شماره 5000", screen);
            shop.Tap("#SearchFilter");
            screen = Row(shop, "◼️ باطل شده ها");
            Assert.Contains("FactorListDoLoop 1 items", screen);
            Assert.Contains("📜 فاکتور شماره 4998", screen);
            shop.Tap("#SearchFilter");
            screen = Row(shop, "◼️ تحويل به پست ها");
            Assert.Contains("FactorListDoLoop 1 items", screen);
            Assert.Contains("#LabelSumOfPriceT \"853\"", screen);

            screen = shop.Tap("item 1/1");
            Assert.Contains("فاکتور شماره : 4999", screen);
            Assert.Contains("\"تحويل به پست\" (tap)", screen);
            // the code's digits are copied and are the post-tracking page's q
            shop.Tap("کدرهگیری پستی : 12345-67890-1234");
            Assert.Contains("[clipboard] 12345678901234", shop.Printed);
            Assert.Contains("[browser] " + shop.Url + "Users/post.aspx?q=12345678901234", shop.Printed);
        }
    }
}
