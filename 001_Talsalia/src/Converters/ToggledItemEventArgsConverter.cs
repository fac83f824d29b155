/*
 * Unwraps the new on or off state from a switch's Toggled event arguments so that it can be passed
 * as a command parameter; it only converts one way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Talsalia.Converters
{
    /// <summary>
    /// Gives the new value a switch's Toggled event carries.
    /// </summary>
    public class ToggledItemEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not ToggledEventArgs, including null, passes through unchanged.
            return value is ToggledEventArgs toggled ? toggled.Value : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
