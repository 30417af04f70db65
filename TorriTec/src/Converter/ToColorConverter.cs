using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    /// <summary>
    /// A hex colour ("#ffcc00") becomes a SolidColorBrush for a shape's Fill; null or "" gives no brush.
    /// </summary>
    public class ToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string hex && !string.IsNullOrWhiteSpace(hex))
            {
                return new SolidColorBrush(Color.FromHex(hex.Trim()));
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
