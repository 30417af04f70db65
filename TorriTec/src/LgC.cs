using System;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorriTec
{
    /// <summary>
    /// Shared helpers: return-link values, number and date formatting, settings, embedded images,
    /// the login encryption and Persian text clean-up.
    /// </summary>
    public class LgC
    {
        private const string LetterDigits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// The value of key in the query of a link such as
        /// "torritec://pay?retfromapp=1&amp;fid=7&amp;bsp=1,200"; "" when the key is absent.
        /// Without a '?' the whole text is read as the query.
        /// </summary>
        public string Request(string opendata, string key)
        {
            if (string.IsNullOrEmpty(opendata) || string.IsNullOrEmpty(key))
            {
                return "";
            }
            string query = opendata;
            int q = query.IndexOf('?');
            if (q > -1)
            {
                query = query.Substring(q + 1);
            }
            int h = query.IndexOf('#');
            if (h > -1)
            {
                query = query.Substring(0, h);
            }
            foreach (string pair in query.Split('&'))
            {
                int eq = pair.IndexOf('=');
                string name = eq > -1 ? pair.Substring(0, eq) : pair;
                if (string.Equals(Uri.UnescapeDataString(name), key, StringComparison.OrdinalIgnoreCase))
                {
                    return eq > -1 ? Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' ')) : "";
                }
            }
            return "";
        }

        /// <summary>
        /// A number with ',' between thousands, e.g. 1234000 → "1,234,000". Null gives "", and a
        /// value that is not a number is returned as its text.
        /// </summary>
        public string ToPol(object value)
        {
            if (value == null)
            {
                return "";
            }
            try
            {
                decimal number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                return number.ToString("#,0.##", CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// HHmm → "HH:mm", e.g. 1405 → "14:05" and 905 → "09:05".
        /// </summary>
        public string IntToTime(int time)
        {
            return (time / 100).ToString("00", CultureInfo.InvariantCulture) + ":" + (time % 100).ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// yyyymmdd → "yyyy/mm/dd" with sep between the parts, e.g. (14050927, '/', 1) →
        /// "1405/09/27". Mode 1, the only one used, is the full date.
        /// </summary>
        public string FormatDate(int date, char sep, int mode)
        {
            int year = date / 10000;
            int month = date / 100 % 100;
            int day = date % 100;
            return year.ToString("0000", CultureInfo.InvariantCulture) + sep + month.ToString("00", CultureInfo.InvariantCulture) + sep + day.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A stored setting; false when absent.
        /// </summary>
        public bool GetSettingsBool(string key)
        {
            return Preferences.Get(key, false);
        }

        /// <summary>
        /// A stored setting; "" when absent.
        /// </summary>
        public string GetSettingsString(string key)
        {
            return Preferences.Get(key, "");
        }

        public void SetSettings(string key, bool value)
        {
            Preferences.Set(key, value);
        }

        /// <summary>
        /// A null value removes the setting.
        /// </summary>
        public void SetSettings(string key, string value)
        {
            Preferences.Set(key, value);
        }

        /// <summary>
        /// The embedded image TorriTec.Images.name of this assembly.
        /// </summary>
        public ImageSource EmbededImage(string name)
        {
            return ImageSource.FromResource(App.EmbededImagePath + name, typeof(LgC).GetTypeInfo().Assembly);
        }

        /// <summary>
        /// Today in the Persian (Jalali) calendar as "yyyy/mm/dd"; a non-empty sep replaces '/'.
        /// </summary>
        public string TodayDate(string sep)
        {
            var pc = new PersianCalendar();
            DateTime now = DateTime.Now;
            int date = pc.GetYear(now) * 10000 + pc.GetMonth(now) * 100 + pc.GetDayOfMonth(now);
            string formatted = FormatDate(date, '/', 1);
            return string.IsNullOrEmpty(sep) ? formatted : formatted.Replace("/", sep);
        }

        /// <summary>
        /// AES-256-CBC with PKCS7 padding of the UTF-8 text: the AES key is SHA256 of the UTF-8
        /// key, the IV is MD5 of it; the result is Base64. The server reverses it with the same key.
        /// </summary>
        public string EncryptData(string plain, string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key ?? "");
            using (SHA256 sha = SHA256.Create())
            using (MD5 md5 = MD5.Create())
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = sha.ComputeHash(keyBytes);
                aes.IV = md5.ComputeHash(keyBytes);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] data = Encoding.UTF8.GetBytes(plain ?? "");
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }

        /// <summary>
        /// length random letters and digits.
        /// </summary>
        public string MakeRandom(int length)
        {
            var sb = new StringBuilder(length);
            byte[] one = new byte[1];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                while (sb.Length < length)
                {
                    rng.GetBytes(one);
                    // 248 is the largest multiple of 62 below 256, so every character is equally likely.
                    if (one[0] < 248)
                    {
                        sb.Append(LetterDigits[one[0] % LetterDigits.Length]);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Arabic ي ى ك become Persian ی ک, and Persian or Arabic digits become 0-9.
        /// </summary>
        public string FarsiProblem(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c >= '\u06F0' && c <= '\u06F9')
                {
                    sb.Append((char)('0' + (c - '\u06F0')));
                }
                else if (c >= '\u0660' && c <= '\u0669')
                {
                    sb.Append((char)('0' + (c - '\u0660')));
                }
                else if (c == '\u064A' || c == '\u0649')
                {
                    sb.Append('\u06CC');
                }
                else if (c == '\u0643')
                {
                    sb.Append('\u06A9');
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 0-9 become Persian digits ۰-۹.
        /// </summary>
        public string ToFarsiNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                sb.Append(c >= '0' && c <= '9' ? (char)('\u06F0' + (c - '0')) : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only the digits of text, as 0-9 (Persian and Arabic digits included); "" if none.
        /// </summary>
        public string ToNumberStr(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            var sb = new StringBuilder();
            foreach (char c in FarsiProblem(text))
            {
                if (c >= '0' && c <= '9')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// True for 11 digits 0-9 starting "09".
        /// </summary>
        public bool Checkmobile(string mobile)
        {
            return mobile != null && Regex.IsMatch(mobile, "^09[0-9]{9}$");
        }

        public bool Checkmail(string mail)
        {
            return mail != null && Regex.IsMatch(mail, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// The first mobile number (09 and nine more digits) in text, in 0-9; Persian and Arabic
        /// digits are read too. "" if none.
        /// </summary>
        public string GetMobile(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            Match m = Regex.Match(FarsiProblem(text), "09[0-9]{9}");
            return m.Success ? m.Value : "";
        }

        /// <summary>
        /// The text between the first start and the next end after it; "" when either is missing.
        /// </summary>
        public string GetBetweenTag(string text, string start, string end)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(start) || string.IsNullOrEmpty(end))
            {
                return "";
            }
            int s = text.IndexOf(start, StringComparison.Ordinal);
            if (s < 0)
            {
                return "";
            }
            s += start.Length;
            int e = text.IndexOf(end, s, StringComparison.Ordinal);
            return e < 0 ? "" : text.Substring(s, e - s);
        }
    }
}
