/*
 * Code-behind for the parking lot profile page: the constructor loads the XAML, sets the back
 * button title, then gives two bindable layouts their row templates. Each template builds a
 * horizontal row through CreateItemLayout and upper-cases its first label with a converter found
 * by UpperCaseConverter.
 */
using System;
using Xamarin.Forms;
using Talsalia.Model;
using Talsalia.View.Controls;
using Talsalia.View.Extensions;
using Talsalia.ViewModel;

namespace Talsalia.View
{
    public partial class ParkingLotProfilePage : BindableContentPage
    {

        private double? scrollPosition;
   
        public ParkingLotProfilePage()
        {
            // Must run first, since it creates AvailabilityList and ServiceList, which the
            // template calls below use.
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, Resource.TalsaliaResources.BackButtonText);

            // The lists take their rows from the locator's view model (AvailabilityRows,
            // AvailableServices); the row layouts are the templates below.
            BindableLayout.SetItemTemplate(AvailabilityList, AvailabilityItemTemplate);
            BindableLayout.SetItemTemplate(ServiceList, ServiceItemTemplate);
        }

        /// <summary>
        /// Each access builds a new DataTemplate. Rows show the service name in upper case,
        /// followed by a fixed 20x20 checkmark.
        /// </summary>
        private DataTemplate ServiceItemTemplate => new DataTemplate(() =>
        {
            // The row comes with platform padding; the name label fills and expands so the
            // checkmark stays at the right end.
            var layout = CreateItemLayout();

            var name = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
            };
            // UpperCaseConverter is read inside the factory, so the lookup repeats for every row;
            // if it yields null, the name is shown unconverted.
            name.SetBinding(Label.TextProperty, new Binding("Name", converter: UpperCaseConverter));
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
        /// Builds a new template on each access; every row gets a day label that expands to push
        /// the bold hours label to the right edge.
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
            // Hours is bound as given, with no converter.
            hours.SetBinding(Label.TextProperty, new Binding("Hours"));
            layout.Children.Add(hours);

            return layout;
        });

        private static StackLayout CreateItemLayout()
        {
            // Android pads 10 on every side; iOS pads 15 on the left and 10 elsewhere; any other
            // platform keeps zero padding.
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

        private IValueConverter UpperCaseConverter
        {
            get
            {
                object converter;
                // Page resources win over application resources; a page entry that is not an
                // IValueConverter yields null without falling back to the application.
                if (Resources != null && Resources.TryGetValue("UpperCaseConverter", out converter))
                    return converter as IValueConverter;
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("UpperCaseConverter", out converter))
                    return converter as IValueConverter;
                // Null when neither dictionary holds the key.
                return null;
            }
        }
    
    }

}
