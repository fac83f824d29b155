/*
 * Builds, in code, the row template for a list of invoice items: each row shows an upper-cased
 * title, a gross amount in forints and a separator line beneath. Every style is fetched through
 * FindStaticResource, which checks the page's resources before the application's.
 */
using System.Security.Cryptography;
using Microsoft.AppCenter.Analytics;
using Talsalia.Resource;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.ScrollView;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChargingDetailsPage : BindableContentPage
    {
        public ChargingDetailsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The factory lambda runs once per created row, so each row gets its own labels and its
        /// own resource lookups.
        /// </summary>
        private DataTemplate CreateInvoiceRowTemplate()
        {
            return new DataTemplate(() =>
            {
                var titleLabel = new Label
                {
                    Style = (Style)FindStaticResource("SettingsBlockLabelStyle"),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                titleLabel.SetBinding(Label.TextProperty,
                    new Binding("Title", converter: (IValueConverter)FindStaticResource("UpperCaseConverter")));

                var amountLabel = new Label
                {
                    Style = (Style)FindStaticResource("SettingsBlockRightLabelStyle"),
                    WidthRequest = 70d
                };
                // N0 rounds to whole units with culture-dependent grouping, e.g. 12345.6 becomes
                // "12,346 Ft" under an English culture.
                amountLabel.SetBinding(Label.TextProperty, new Binding("GrossAmount", stringFormat: "{0:N0} Ft"));

                var contentBlock = new StackLayout
                {
                    Style = (Style)FindStaticResource("SettingsContentBlockStyle"),
                    Children = { titleLabel, amountLabel }
                };

                var separator = new BoxView
                {
                    Style = (Style)FindStaticResource("FormSeparator")
                };

                // Zero spacing keeps the separator directly under the content block.
                return new StackLayout
                {
                    Spacing = 0d,
                    Children = { contentBlock, separator }
                };
            });
        }

        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            // Falls back to application-wide resources; the indexer throws KeyNotFoundException if
            // neither dictionary has the key.
            return Application.Current.Resources[key];
        }
    }
}
