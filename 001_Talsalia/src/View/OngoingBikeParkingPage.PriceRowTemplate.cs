/*
 * Builds the XAML-backed page and a row template that shows an hour-count text beside an estimated
 * price. Each row is a styled stack layout holding two small labels whose text is bound to the row
 * item's NumberOfHoursText and EstimatedPrice.
 */
using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    public partial class OngoingBikeParkingPage : BindableContentPage
    {
        public OngoingBikeParkingPage ()
		{
			InitializeComponent ();
        }

        DataTemplate PriceRowTemplate()
        {
            // The lambda runs once per row, so each item gets its own labels and bindings.
            return new DataTemplate(() =>
            {
                Label contentLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)Application.Current.Resources["FormLabelColor"],
                };
                contentLabel.SetBinding(Label.TextProperty, "NumberOfHoursText");

                Label value = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)Application.Current.Resources["TalsaliaPurpleColor"],
                };
                // N0 rounds to a whole number with culture-dependent grouping, so 1234.6 shows as
                // "1,235 Ft" under en-US.
                value.SetBinding(Label.TextProperty, new Binding("EstimatedPrice", stringFormat: "{0:N0} Ft"));

                StackLayout content = new StackLayout
                {
                    Style = (Style)Application.Current.Resources["SettingsContentBlockStyle"]
                };

                // The hour text is added first, so it sits before the price.
                content.Children.Add(contentLabel);
                content.Children.Add(value);

                return content;
            });
        }
    }
}
