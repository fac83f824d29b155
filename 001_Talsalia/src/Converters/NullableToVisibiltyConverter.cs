/*
 * Turns any bound value into a bool suited to IsVisible; it only converts one way, and ConvertBack
 * throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Talsalia.Converters
{
    /// <summary>
    /// True (visible) when the value is not null.
    /// </summary>
    public class NullableToVisibiltyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only null counts as absent, so an empty string or a zero still gives true.
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
