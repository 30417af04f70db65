using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    /// <summary>
    /// Parameter "Lower" gives the text in lower case, "Upper" in upper case; anything else
    /// leaves it unchanged. Null stays null.
    /// </summary>
    public class ToCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string text))
                return value;

            switch (parameter as string)
            {
                case "Lower":
                    return text.ToLowerInvariant();
                case "Upper":
                    return text.ToUpperInvariant();
                default:
                    return text;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
