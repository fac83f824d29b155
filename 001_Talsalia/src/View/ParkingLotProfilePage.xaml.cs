using System;
using Xamarin.Forms;
using Talsalia.Common.Logging;
using Talsalia.Common.Settings;
using Talsalia.Model;
using Talsalia.View.Controls;
using Talsalia.View.Extensions;
using Talsalia.ViewModel;

namespace Talsalia.View
{
    public partial class ParkingLotProfilePage : BindableContentPage
    {

        private double? scrollPosition;
   
        public ParkingLotProfilePage(ParkingLotViewModel viewModel)
        {
            InitializeComponent();
            // The lot is read before the binding context is set, and is taken as non-null here.
            var parkingLot = viewModel.parkingLot;
            this.BindingContext = viewModel;

            this.Title = parkingLot.name;
            // Throws if imageUrl is null or not an absolute URI. Cached images stay valid for 30
            // days.
            parkingLotImage.Source = new UriImageSource { Uri = new Uri(parkingLot.imageUrl), CachingEnabled = true, CacheValidity = new TimeSpan(30, 0, 0, 0) };

            // The order of these entries sets each choice's index, which runs from 0 for no
            // reminder to 3 for three hours before.
            AlertMe.Items.Add("Don't Notify");
            AlertMe.Items.Add("1 Hour before");
            AlertMe.Items.Add("2 Hour before");
            AlertMe.Items.Add("3 Hour before");

            // A null opening list leaves the hours section empty. Each entry adds two children,
            // the day and then the bold hours, so the two labels stay paired in that order.
            if (parkingLot.opening != null)
            {
                foreach (var item in parkingLot.opening)
                {
                    AvailabilityList.Children.Add(new Label
                    {
                        Text = item.Day,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                    });
                    AvailabilityList.Children.Add(new Label
                    {
                        Text = item.Hours,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.End,
                        HorizontalTextAlignment = TextAlignment.End,
                        FontAttributes = FontAttributes.Bold
                    });
                }
            }

            // A null services list leaves the section empty. Each service adds a name label
            // followed by a checkmark image. Unlike the template, the name is shown as given, not
            // upper-cased.
            if (parkingLot.services != null)
            {
                foreach (var item in parkingLot.services)
                {
                    ServiceList.Children.Add(new Label
                    {
                        Text = item,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                    });
                    ServiceList.Children.Add(new Image
                    {
                        Source = "checkmark.png",
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 20,
                        WidthRequest = 20,
                        HorizontalOptions = LayoutOptions.End,
                    });
                }
            }
        }

        /// <summary>
        /// Each access builds a new DataTemplate. Rows show the bound item itself in upper case,
        /// followed by a fixed 20x20 checkmark.
        /// </summary>
        private DataTemplate ServiceItemTemplate => new DataTemplate(() =>
        {
            var layout = CreateItemLayout();

            var name = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
            };
            // Path "." binds the whole item, so the items are expected to be plain strings.
            name.SetBinding(Label.TextProperty, new Binding(".", converter: UpperCaseConverter));
            layout.Children.Add(name);

            layout.Children.Add(new Image
            {
                Source = "checkmark.png",
                Aspect = Aspect.AspectFill,
                HeightRequest = 20,
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.End,
            });

            return layout;
        });

        /// <summary>
        /// Rows pair the upper-cased Day with the bold Hours taken from each bound item.
        /// </summary>
        private DataTemplate AvailabilityItemTemplate => new DataTemplate(() =>
        {
            var layout = CreateItemLayout();

            var day = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
            };
            day.SetBinding(Label.TextProperty, new Binding("Day", converter: UpperCaseConverter));
            layout.Children.Add(day);

            var hours = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            hours.SetBinding(Label.TextProperty, new Binding("Hours"));
            layout.Children.Add(hours);

            return layout;
        });

        /// <summary>
        /// Builds the row container shared by both templates; padding depends on the runtime
        /// platform, and any other platform gets zero padding.
        /// </summary>
        private static StackLayout CreateItemLayout()
        {
            var padding = default(Thickness);
            if (Device.RuntimePlatform == Device.Android)
                padding = new Thickness(10);
            else if (Device.RuntimePlatform == Device.iOS)
                padding = new Thickness(15, 10, 10, 10);

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = padding
            };
        }

        /// <summary>
        /// Looks up "UpperCaseConverter" in the page resources first, then in the application
        /// resources. It returns null when neither holds it, or when the entry is not an
        /// IValueConverter, and the bindings then show the text unchanged.
        /// </summary>
        private IValueConverter UpperCaseConverter
        {
            get
            {
                object converter;
                if (Resources != null && Resources.TryGetValue("UpperCaseConverter", out converter))
                    return converter as IValueConverter;
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("UpperCaseConverter", out converter))
                    return converter as IValueConverter;
                return null;
            }
        }
    
    }

}
