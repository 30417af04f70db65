/*
 * Binding converter that turns a count into a bool, one-way: by default true for any non-zero
 * count, or, with the parameter "N", true only for zero.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    public class CountToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string && parameter.ToString() == "N")
            {
                //سبد خالی
                return int.Parse(value.ToString()) == 0;
            }
            else
            {
                // The value is parsed through ToString, so null throws NullReferenceException and
                // non-numeric text throws FormatException; e.g. "3" gives true and "0" gives
                // false.
                return int.Parse(value.ToString()) != 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
