using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    /// <summary>
    /// True when the bound picture URL is not null, empty or blank.
    /// </summary>
    public class PictureToShowConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
