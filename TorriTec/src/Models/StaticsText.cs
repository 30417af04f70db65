/*
 * Static text templates: a share message with brace-delimited placeholders, and an invite message
 * built from the SiteDesc application resource.
 */
using Xamarin.Forms;

namespace TorriTec.Models
{
    class StaticsText
    {

        public static string ShareTemplate = "🔸 {عنوان}\n" +
            "🔸 کد : {کد}\n" +
            "🔸 رنگ : {رنگ}\n" +
            "🔸 مارک : {مارک}\n" +
            "🔸 {مشخصات}\n" +
            "💰 قیمت : {قیمت} تومان 💰 \n\n" +
            "#{گروه}";

        /// <summary>
        /// Reads Application.Current.Resources when the static fields initialise, so the
        /// application and its SiteDesc resource must exist before this class is first used.
        /// </summary>
        public static string DostanTemplate = "سلام دوست من\n" +
            "با این لینک در " + Application.Current.Resources["SiteDesc"] + " ثبت نام کن و برنامه را نصب کن. فروشگاه دارای امکانات و جوایز متنوعی برای همکاری و فروش می باشد. \n";
    }
}
