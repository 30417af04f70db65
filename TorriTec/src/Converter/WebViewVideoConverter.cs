using System;
using System.Globalization;
using System.Net;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    /// <summary>
    /// A video URL (mp4) becomes an HtmlWebViewSource holding one full-width video element; the
    /// parameter gives its attributes, e.g. "controls autoplay loop muted". Null or "" gives null.
    /// </summary>
    public class WebViewVideoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string url) || string.IsNullOrWhiteSpace(url))
                return null;

            string attributes = parameter as string ?? "";

            return new HtmlWebViewSource
            {
                Html = "<!DOCTYPE html><html><head><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\" />" +
                       "<style>html,body{margin:0;padding:0;height:100%;background:#000;}video{width:100%;height:100%;object-fit:contain;}</style></head>" +
                       "<body><video src=\"" + WebUtility.HtmlEncode(url) + "\" " + attributes + "></video></body></html>"
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
