using System;
using System.Globalization;
using Xamarin.Forms;

namespace Talsalia.Converters
{
    /// <summary>
    /// True (visible) when the value's text is not null, empty or white space.
    /// </summary>
    public class StringToVisibiltyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
