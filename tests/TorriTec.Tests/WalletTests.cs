/*
 * Checks topping up the wallet and the payments ledger through the Shop harness. TopUp gets a
 * charge pay link from the backend and visits it, which credits the wallet the way the bank page
 * does; Menu opens the side menu where the balance shows. The first test pays once through the app
 * and browser and once through TopUp, so the balance goes 500,000, 1,020,000, 1,540,000. The
 * second makes twenty top-ups and pages the ledger to its end.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace TorriTec.Tests
{
    public class WalletTests
    {
        /// <summary>Asks for a pay link as the signed-in phone does (token the app stored), and pays it.</summary>
        static void TopUp(Shop shop, string bank, long pay, long charge)
        {
            var link = shop.Call("chargelink", "{\"BankKey\":\"" + bank + "\",\"PayPrice\":" + pay + ",\"ChargePrice\":" + charge + "}").GetProperty("PayLink").GetString();
            // Only the return link is checked, and it is not launched, so the app sees the credit
            // only when the profile is read again.
            Assert.StartsWith("torritec://pay?retfromapp=1&chargeid=", shop.Visit(link));
        }

        static string Menu(Shop shop) => shop.Tap("ImageButton resource TorriTec.Images.menuicon72");

        [Fact]
        public void TopUpPaysAtTheBankReturnsWithThanksAndTheMenuShowsTheNewBalance()
        {
            using var shop = new Shop();
            shop.SignIn();
            Assert.Contains("موجودی حساب شما : 500,000 تومان", Menu(shop));
            var screen = shop.Tap("Label \"شارژ اعتبار حساب\"");
            Assert.Contains("== ChargePage", screen);
            Assert.Contains("ChargeListDoLoop 3 items", screen);
            Assert.Contains("\"شارژ نقره ای\"", screen);
            Assert.Contains("\"⭐⭐\"", screen);
            Assert.Contains("\"1,060,000 تومان اعتبار\"", screen);
            // Before any top-up, the charge total reads 0.
            Assert.Contains("#LabelSumOfChargeT \"0\"", screen);

            // the offer's banks, its pay and charge prices and the gift
            screen = shop.Tap("Label \"شارژ برنزی\"");
            Assert.Contains("== ChargePopup", screen);
            // The gift is the charge less the pay: 520,000 − 500,000 = 20,000.
            Assert.Contains("مبلغی که حسابتان شارژ می شود : 520,000 تومان⏎مبلغ قابل پرداخت : 500,000 تومان⏎سود شما از این پرداخت : 20,000 تومان", screen);
            Assert.Contains("#BankSadad", screen);
            Assert.Contains("#BankMellat", screen);
            // This offer lists only two of the banks.
            Assert.DoesNotContain("#BankIkc", screen);
            Assert.DoesNotContain("#BankCartToCart", screen);

            shop.Tap("#BankMellat");
            // Choosing a bank prints the pay page link, which is taken from the printed output.
            var link = Regex.Match(shop.Printed, @"\[browser\] (\S+)").Groups[1].Value;
            Assert.StartsWith(shop.Url + "Users/Pay.aspx?chargeid=", link);
            // the bank's page credits the wallet and hands back the app's return link
            var back = shop.Visit(link);
            // bsp carries the credited amount, 520000, not the 500,000 paid.
            Assert.Matches(@"^torritec://pay\?retfromapp=1&chargeid=\d+&bsp=520000$", back);

            shop.Run("quit");
            screen = shop.Launch(back);
            Assert.Contains("با تشکر از شارژ شما", screen);
            Assert.Contains("به مبلغ 520000 تومان با موفقیت انجام گردید", screen);
            shop.Tap("#ButtonAccept");
            screen = Menu(shop);
            // The opening 500,000 plus 520,000 gives 1,020,000.
            Assert.Contains("موجودی حساب شما : 1,020,000 تومان", screen);
            // the balance label refreshes the profile in place
            TopUp(shop, "BankSadad", 500000, 520000);
            // Another 520,000 gives 1,540,000.
            Assert.Contains("موجودی حساب شما : 1,540,000 تومان", shop.Tap("موجودی حساب شما"));

            screen = shop.Tap("Label \"شارژ اعتبار حساب\"");
            // The totals are shown in thousands: two charges of 520,000 give 1,040, and two gifts
            // of 20,000 give 40.
            Assert.Contains("#LabelSumOfChargeT \"1,040\"", screen);
            Assert.Contains("#LabelSumOfBonosT \"40\"", screen);
        }

        [Fact]
        public void LedgerShowsRowsAndTotalsAndPagesToTheEnd()
        {
            using var shop = new Shop();
            shop.SignIn();
            for (int i = 0; i < 20; i++)
                TopUp(shop, "BankMellat", 500000, 520000);
            Menu(shop);
            var screen = shop.Tap("Label \"گزارش دریافتی و پرداختی ها\"");
            Assert.Contains("== BankPayPage", screen);
            Assert.Contains("BankPayListDoLoop 20 items", screen);
            Assert.Contains("#LabelSumOfBestankariT \"10,900\"", screen);
            Assert.Contains("#LabelSumOfBedehkariT \"0\"", screen);
            Assert.Contains("#LabelSumOfMandehT \"10,900\"", screen);
            // newest first: the last top-up with the running balance
            Assert.Matches("Label \"واریز\"\\s+\\d+ +Label \"شارژ کیف پول شماره 320 ", screen);
            Assert.Contains("\"مبلغ واریزی 520,000 تومان\"", screen);
            Assert.Contains("\"مانده 10,900,000 تومان\"", screen);
            Assert.Contains("\"تاریخ : 1", screen);
            // the list shown to its end asks for page 2: the opening balance, the oldest row
            screen = shop.Run("screen");
            // Page 2 adds a single row, the opening balance, so the count goes from 20 to 21.
            Assert.Contains("BankPayListDoLoop 21 items", screen);
            Assert.Contains("\"موجودی اولیه کیف پول\"", screen);
            Assert.Contains("\"مانده 500,000 تومان\"", screen);
            screen = shop.Run("screen");
            // Showing the list again keeps 21 rows and no loader, so paging has stopped.
            Assert.Contains("BankPayListDoLoop 21 items", screen);
            Assert.DoesNotContain("activityLoadmore running", screen);
        }
    }
}
