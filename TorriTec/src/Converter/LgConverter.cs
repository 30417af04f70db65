/*
 * One-way converter that dispatches on the first '|' segment of a string parameter to formatting
 * helpers on LgC, or to a status test; unknown keys and non-string parameters give an empty
 * string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    public class LgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string pstr)
            {
                var lgc = new LgC();
                var mparam = pstr.Split('|');
                // A new LgC is made on each call, so nothing is kept between calls. IntToTime and
                // FormatDate unbox value as int, so a long, string or null throws. FaStatus needs
                // the whole parameter to be "FaStatus"; any extra segment falls through to "". It
                // is true only for a value whose text is "0" or "1".
                if (mparam[0] == "ToPol") return lgc.ToPol(value);
                else if (mparam[0] == "IntToTime") return lgc.IntToTime((int)value);
                else if (mparam[0] == "FormatDate") return lgc.FormatDate((int)value, '/', 1);
                else if (mparam[0] == "FaStatus" && mparam.Length == 1)
                    return value.ToString() == "0" || value.ToString() == "1";
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
