/*
 * Builds a parking lot profile page whose price rows and service icons are produced from code
 * rather than XAML templates. After the XAML is loaded, the constructor binds the page title and
 * gives two named bindable layouts a template each. Each template's factory builds a fresh view
 * per item, binding to that item's properties. Styles, colours and the converter come from page
 * resources first, then application resources.
 */
using System;
using Xamarin.Forms;
using Talsalia.ViewModel;
using Talsalia.Resource;
using GalaSoft.MvvmLight.Messaging;
using Talsalia.Model;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using System.Runtime.CompilerServices;
using Plugin.StoreReview;
using Talsalia.Converters;

namespace Talsalia.View
{
    public partial class OpenEndedParkingLotProfilePage : BindableContentPage
    {
        public OpenEndedParkingLotProfilePage()
        {
            // Must run before the template assignments below, since it creates the PriceList and
            // ServiceList elements they use.
            InitializeComponent();

            //Binding the header with valid text after the viewmodel shows up and make initialization.
            this.SetBinding(TitleProperty, "HeaderTiltle");

            // The price rows and the service icons are laid out by the templates below.
            BindableLayout.SetItemTemplate(PriceList, PriceItemTemplate);
            BindableLayout.SetItemTemplate(ServiceList, ChargerItemTemplate);
        }

        /// <summary>
        /// Each read builds a new DataTemplate, but it is only read once, in the constructor.
        /// </summary>
        private DataTemplate PriceItemTemplate => new DataTemplate(CreatePriceItemView);

        private DataTemplate ChargerItemTemplate => new DataTemplate(CreateChargerItemView);

        /// <summary>
        /// Called once per item in PriceList's items, and the item becomes the view's binding
        /// context, so the bindings below resolve against that item.
        /// </summary>
        private StackLayout CreatePriceItemView()
        {
            var layout = new StackLayout
            {
                Style = (Style)FindStaticResource("SettingsContentBlockStyle")
            };

            var hoursLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = (Color)FindStaticResource("FormLabelColor")
            };
            hoursLabel.SetBinding(Label.TextProperty, "NumberOfHoursText");
            layout.Children.Add(hoursLabel);

            var priceLabel = new Label
            {
                TextColor = (Color)FindStaticResource("TalsaliaPurpleColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.End
            };
            // N0 rounds to a whole number and uses the current culture's group separator, e.g.
            // 12500.4 becomes "12,500 Ft" under an English culture.
            priceLabel.SetBinding(Label.TextProperty, "EstimatedPrice", stringFormat: "{0:N0} Ft");
            layout.Children.Add(priceLabel);

            return layout;
        }

        private StackLayout CreateChargerItemView()
        {
            var layout = new StackLayout
            {
                Padding = new Thickness(10, 20, 10, 0),
                Orientation = StackOrientation.Vertical,
                WidthRequest = 60,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var iconImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                CacheDuration = TimeSpan.FromDays(14)
            };
            // Downloaded icons stay in the image cache for 14 days, as set on the image above.
            iconImage.SetBinding(CachedImage.SourceProperty, "IconUrl");
            layout.Children.Add(iconImage);

            var nameLabel = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                Style = (Style)FindStaticResource("ScrollViewLabelStyle")
            };
            // The name is shown in upper case through the converter from resources.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)FindStaticResource("UpperCaseConverter")));
            layout.Children.Add(nameLabel);

            return layout;
        }

        /// <summary>
        /// The page's own dictionary wins when both define a key; otherwise the lookup falls
        /// through to the application's dictionary.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
