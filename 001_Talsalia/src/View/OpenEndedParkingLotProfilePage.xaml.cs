/*
 * Builds, in code, the row template for a list of opening hours, where each row is a styled stack
 * showing its Day text upper-cased by a converter and its Hours text. The styles and the converter
 * are found by key, first in the page's resources and then in the application's.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class OpenEndedParkingLotProfilePage : BindableContentPage
    {
        private DataTemplate CreateOpeningHoursItemTemplate()
        {
            // The lookups run inside this factory, so a missing key throws only when a row is
            // created, not when the template is returned.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Style = (Style)FindStaticResource("SettingsContentBlockStyle")
                };

                var dayLabel = new Label();
                dayLabel.SetBinding(Label.TextProperty, new Binding("Day", converter: (IValueConverter)FindStaticResource("UpperCaseConverter")));
                dayLabel.Style = (Style)FindStaticResource("SettingsBlockLabelStyle");
                layout.Children.Add(dayLabel);

                var hoursLabel = new Label();
                hoursLabel.SetBinding(Label.TextProperty, new Binding("Hours"));
                hoursLabel.Style = (Style)FindStaticResource("SettingsBlockRightLabelStyle");
                layout.Children.Add(hoursLabel);

                return layout;
            });
        }

        private object FindStaticResource(string key)
        {
            // A key in the page's own resources wins over the same key at application level.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // A key found in neither place throws rather than returning null.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
