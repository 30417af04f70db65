// Replaces the shop's backend: Persian text helpers it needs (digits, amounts in words, Jalali dates on the wire).
using System.Globalization;
using System.Text;

namespace TorriTec.Server
{
    internal static class PersianText
    {
        static readonly PersianCalendar Calendar = new();

        /// <summary>Persian and Arabic digits to ASCII, Arabic yeh/kaf to Persian, ZWNJ to space, spaces squeezed.</summary>
        public static string Normalize(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new StringBuilder(s.Length);
            foreach (var ch in s)
            {
                if (ch >= '\u06F0' && ch <= '\u06F9') sb.Append((char)('0' + ch - '\u06F0'));
                else if (ch >= '\u0660' && ch <= '\u0669') sb.Append((char)('0' + ch - '\u0660'));
                else if (ch == '\u064A') sb.Append('\u06CC');
                else if (ch == '\u0643') sb.Append('\u06A9');
                else if (ch == '\u200C' || char.IsWhiteSpace(ch)) sb.Append(' ');
                else sb.Append(ch);
            }
            return System.Text.RegularExpressions.Regex.Replace(sb.ToString(), " {2,}", " ").Trim();
        }

        /// <summary>Jalali yyyymmdd, e.g. 14050927.</summary>
        public static int JalaliDate(DateTime d) => Calendar.GetYear(d) * 10000 + Calendar.GetMonth(d) * 100 + Calendar.GetDayOfMonth(d);

        /// <summary>HHmm, e.g. 1405.</summary>
        public static int Time(DateTime d) => d.Hour * 100 + d.Minute;

        static readonly string[] Ones = { "", "یک", "دو", "سه", "چهار", "پنج", "شش", "هفت", "هشت", "نه" };
        static readonly string[] Teens = { "ده", "یازده", "دوازده", "سیزده", "چهارده", "پانزده", "شانزده", "هفده", "هجده", "نوزده" };
        static readonly string[] Tens = { "", "", "بیست", "سی", "چهل", "پنجاه", "شصت", "هفتاد", "هشتاد", "نود" };
        static readonly string[] Hundreds = { "", "صد", "دویست", "سیصد", "چهارصد", "پانصد", "ششصد", "هفتصد", "هشتصد", "نهصد" };
        static readonly string[] Scales = { "", "هزار", "میلیون", "میلیارد", "هزار میلیارد" };

        /// <summary>An amount in Persian words, e.g. 1250000 → "یک میلیون و دویست و پنجاه هزار".</summary>
        public static string Words(long n)
        {
            if (n == 0) return "صفر";
            if (n < 0) return "منفی " + Words(-n);
            var parts = new List<string>();
            for (int scale = 0; n > 0 && scale < Scales.Length; scale++, n /= 1000)
            {
                int g = (int)(n % 1000);
                if (g == 0) continue;
                var w = ThreeDigits(g);
                parts.Insert(0, scale == 0 ? w : w + " " + Scales[scale]);
            }
            return string.Join(" و ", parts);
        }

        static string ThreeDigits(int n)
        {
            var p = new List<string>();
            if (n >= 100) p.Add(Hundreds[n / 100]);
            int r = n % 100;
            if (r >= 10 && r < 20) p.Add(Teens[r - 10]);
            else
            {
                if (r >= 20) p.Add(Tens[r / 10]);
                if (r % 10 > 0) p.Add(Ones[r % 10]);
            }
            return string.Join(" و ", p);
        }
    }
}
