/*
 * One-way converter from a count to a bool: non-negative gives true, or, with the parameter "N",
 * only negative gives true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    public class CountToShowConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // E.g. value 0 gives true, or false with "N"; value -1 gives false, or true with "N".
            // Non-numeric text throws FormatException.
            return (parameter is string && parameter.ToString() == "N") ? int.Parse(value.ToString()) < 0 : int.Parse(value.ToString()) >= 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
