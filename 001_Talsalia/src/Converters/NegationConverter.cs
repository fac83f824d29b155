using System;
using System.Globalization;
using Xamarin.Forms;

namespace Talsalia.Converters
{
    /// <summary>
    /// Turns a bool into its opposite, both ways; anything that is not a bool counts as false.
    /// </summary>
    public class NegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
