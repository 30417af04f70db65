using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    /// <summary>
    /// Formats a product's multi-line specifications (OtherAttr): parameter "Satr1" gives the first
    /// non-blank line only (the collapsed view), anything else the whole text with "\r\n" made "\n"
    /// and outer blank lines trimmed. Null gives "".
    /// </summary>
    public class OtherAttrFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = (value as string ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Trim();

            if (parameter as string == "Satr1")
            {
                return text.Split('\n').Select(line => line.Trim()).FirstOrDefault(line => line != "") ?? "";
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
