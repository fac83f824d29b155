/*
 * Unwraps the item from a list event's arguments, so that a command wired through
 * ListViewSelectedItemBehavior receives the row's item instead of the event arguments; it only
 * converts one way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Talsalia.Converters
{
    /// <summary>
    /// Gives the selected item a list's ItemSelected (or ItemTapped) event carries.
    /// </summary>
    public class SelectedItemEventArgsToSelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each pattern is tried in order, and any other value, including null or an item that
            // is already unwrapped, is returned unchanged.
            switch (value)
            {
                case SelectedItemChangedEventArgs selected:
                    return selected.SelectedItem;
                case ItemTappedEventArgs tapped:
                    return tapped.Item;
                default:
                    return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
