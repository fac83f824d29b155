/*
 * Builds the row template for a list of price estimates on the page. Each row is a stack layout
 * with an hours label on the left and a price label on the right. Styles and colours come from
 * FindResource, which looks in the page's resources first and then in the application's.
 */
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class OpenEndedOngoingParkingPage : BindableContentPage
    {
        #region price template
        private DataTemplate CreatePriceItemTemplate()
        {
            // The factory runs once for each row the list creates, so every item gets its own
            // labels bound to that item.
            return new DataTemplate(() =>
            {
                var priceRow = new StackLayout
                {
                    Style = (Style)FindResource("SettingsContentBlockStyle")
                };

                var hoursLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = (Color)FindResource("FormLabelColor")
                };
                hoursLabel.SetBinding(Label.TextProperty, "NumberOfHoursText");
                priceRow.Children.Add(hoursLabel);

                var priceLabel = new Label
                {
                    TextColor = (Color)FindResource("TalsaliaPurpleColor"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.End
                };
                // N0 adds group separators and drops decimals, so 1500 shows as "1,500 Ft" under
                // an English culture.
                priceLabel.SetBinding(Label.TextProperty, "EstimatedPrice", stringFormat: "{0:N0} Ft");
                priceRow.Children.Add(priceLabel);

                return priceRow;
            });
        }

        private object FindResource(string key)
        {
            object value;
            // Page resources win over application ones. When neither has the key, null comes back:
            // the Style cast then yields null, but a Color cast throws.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
        #endregion
    }
}
