using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorriTec.Converter
{
    /// <summary>
    /// Shows a size's stock under it only when it runs low: a stock from 1 up to the parameter
    /// (e.g. "5") gives "3 عدد"; more, none, or no valid parameter gives "".
    /// </summary>
    public class ToShowInvoiceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int invoice && int.TryParse(parameter as string, out int most) && invoice > 0 && invoice <= most)
            {
                return invoice + " عدد";
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
