/*
 * Maps a bound value to one of two texts set on the converter; it only converts one way, and
 * ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Talsalia.Converters
{
    /// <summary>
    /// Gives TrueText for true and FalseText for anything else.
    /// </summary>
    public class BooleanToStringConverter : IValueConverter
    {
        public string TrueText { get; set; }
        public string FalseText { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true selects TrueText; null, the string "true" or any other non-bool
            // value selects FalseText, which is null if never set.
            return value is bool b && b ? TrueText : FalseText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
