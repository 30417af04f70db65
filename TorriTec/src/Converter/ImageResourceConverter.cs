/*
 * Turns a string into an ImageSource loaded from this assembly's embedded resources under the
 * App.EmbededImagePath prefix; a non-string value, or a string whose load throws, passes through
 * unchanged.
 */
using System;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    public class ImageResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string path)
            {
                try
                {
                    // The prefix and path are joined as plain text with no separator added, and
                    // the lookup uses the converter's own assembly, so the resource must live
                    // there under exactly that joined name.
                    var imageSource = ImageSource.FromResource(App.EmbededImagePath + path, typeof(ImageResourceConverter).GetTypeInfo().Assembly);
                    return imageSource;
                }
                catch (Exception)
                {
                    return value;
                }
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack hands the value back untouched instead of throwing.
            return value;
        }
    }
}
