/*
 * One-way binding converter that picks one of two texts from a "first|second" parameter, depending
 * on whether the bound count is positive.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    public class CountToReturnConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string)
            {
                var parts = parameter.ToString().Split('|');
                // E.g. parameter "Yes|No": value 2 gives "Yes", while 0 or -1 gives "No"; a
                // parameter with one or three parts gives an empty string.
                return parts.Length == 2 ? (int.Parse(value.ToString()) > 0 ? parts[0] : parts[1]) : "";
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
