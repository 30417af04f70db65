/*
 * One-way converter that returns the inverse of the bound value as a bool.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToBoolean maps null to false, so null gives true; non-zero numbers count as
            // true, and text other than "True" or "False" throws.
            return !System.Convert.ToBoolean(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
