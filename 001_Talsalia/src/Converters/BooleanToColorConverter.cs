/*
 * Maps a bound value to one of two colours set on the converter, such as from XAML; it only
 * converts one way, and ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Talsalia.Converters
{
    /// <summary>
    /// Gives TrueColor for true and FalseColor for anything else.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public Color TrueColor { get; set; }
        public Color FalseColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true selects TrueColor, so null, false, or a non-bool value like the
            // string "true" all select FalseColor.
            return value is bool b && b ? TrueColor : FalseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
