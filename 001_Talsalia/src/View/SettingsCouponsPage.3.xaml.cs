/*
 * Binds the page to the view model from LocatorExtension.SettingsCoupons and hides its
 * selected-coupon panel whenever the page appears or disappears. When that view model raises
 * AbpressCoupon, an animation runs on the Expander element. The nested template class builds each
 * coupon card in code: code and amount on the left, the validity window on the right, service-type
 * icons below it, and a parking-lot restriction notice across the bottom. Tapping a card passes
 * that card's coupon to SelectCouponCommand, found through the Locator application resource.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;
using Talsalia.Extensions;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.View.Animations;
using Talsalia.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsCouponsPage : ContentPage
    {
        public SettingsCouponsPage()
        {
            InitializeComponent();

            

            // Set after InitializeComponent so that the XAML bindings resolve against this view
            // model.
            BindingContext = LocatorExtension.SettingsCoupons;

            // Clearing the flag on both appear and disappear means that coming back to the page
            // never shows the previously selected coupon.
            Appearing += (sender, e) => LocatorExtension.SettingsCoupons.SelectedCouponVisible = false;
            
            Disappearing += (sender, e) => LocatorExtension.SettingsCoupons.SelectedCouponVisible = false;
            // The handler runs on every AbpressCoupon event the view model raises while this page
            // is subscribed.
            LocatorExtension.SettingsCoupons.AbpressCoupon += SettingsCoupons_AbpressCoupon;
        }

        /// <summary>
        /// A new animation is built on each call, with Expander as its only frame, and then
        /// started.
        /// </summary>
        private void SettingsCoupons_AbpressCoupon(object sender, object e)
        {
            var anim = new FrameUnderscoreAnimation();
            anim.AddFrame(Expander);
            anim.Run();
        }

        private sealed partial class CouponTemplate
        {
            /// <summary>
            /// Builds a new control tree each time it is called, so each list item gets its own
            /// card. The bindings are resolved against that item's properties, not against the
            /// page's view model.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var codeLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = (Color)Application.Current.Resources["TalsaliaPurpleColor"]
                };
                codeLabel.SetBinding(Label.TextProperty, "Code");

                var valueLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                };
                // N0 adds group separators and no decimals, so a Value of 12500 shows as "12,500
                // Ft" under en-US. The separator follows the current culture.
                valueLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:N0} Ft"));

                var codeStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    Spacing = 2,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { codeLabel, valueLabel }
                };
                // Spanning rows 0 and 1 keeps the code and amount beside both the validity stack
                // and the service-type row.
                Grid.SetColumn(codeStack, 0);
                Grid.SetRow(codeStack, 0);
                Grid.SetRowSpan(codeStack, 2);

                var validFromTitle = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    TextColor = (Color)Application.Current.Resources["FormLabelColor"],
                    Text = TalsaliaResources.ValidFromLabelText
                };

                var validFromLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                // One value is formatted twice, as a short date and as a 24-hour time. The date
                // part depends on the culture.
                validFromLabel.SetBinding(Label.TextProperty, new Binding("ValidFrom", stringFormat: "{0:d} {0:HH:mm}"));

                var validToTitle = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    TextColor = (Color)Application.Current.Resources["FormLabelColor"],
                    Text = TalsaliaResources.ValidToLabelText
                };

                var validToLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                validToLabel.SetBinding(Label.TextProperty, new Binding("ValidTo", stringFormat: "{0:d} {0:HH:mm}"));

                var validityStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    Spacing = 2,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Children = { validFromTitle, validFromLabel, validToTitle, validToLabel }
                };
                Grid.SetColumn(validityStack, 1);
                Grid.SetRow(validityStack, 0);

                var serviceTypesStack = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    Padding = new Thickness(0)
                };
                Grid.SetColumn(serviceTypesStack, 1);
                Grid.SetRow(serviceTypesStack, 1);
                // Hidden when the coupon has no service restriction. Otherwise each entry in
                // ServiceTypes is drawn with ServiceTypeTemplate.
                serviceTypesStack.SetBinding(VisualElement.IsVisibleProperty, "HasServiceRestriction");
                serviceTypesStack.SetBinding(BindableLayout.ItemsSourceProperty, "ServiceTypes");
                BindableLayout.SetItemTemplate(serviceTypesStack, new DataTemplate(() => new ServiceTypeTemplate().LoadDataTemplate()));

                var parkingLotRestriction = new ErrorFrame
                {
                    Margin = new Thickness(0, 5)
                };
                Grid.SetColumn(parkingLotRestriction, 0);
                Grid.SetColumnSpan(parkingLotRestriction, 2);
                // Row 2 with a span of two columns places the notice across the full card width,
                // under everything else. It shows only when HasParkingLotRestriction is true.
                Grid.SetRow(parkingLotRestriction, 2);
                parkingLotRestriction.SetBinding(VisualElement.IsVisibleProperty, "HasParkingLotRestriction");
                parkingLotRestriction.SetValue(CustomFrameWithIcon.MessageProperty, TalsaliaResources.SettingsCouponParkingLotRestrictionText);

                // The three auto rows fit their content. The star column takes the width that the
                // auto-sized validity column leaves over.
                var grid = new Grid
                {
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                grid.Children.Add(codeStack);
                grid.Children.Add(validityStack);
                grid.Children.Add(serviceTypesStack);
                grid.Children.Add(parkingLotRestriction);

                var tapGesture = new TapGestureRecognizer();
                // An explicit source is needed because each card's binding context is its coupon,
                // not the view model that owns the command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SettingsCouponsVM.SelectCouponCommand", source: Application.Current.Resources["Locator"]));
                // Binding "." passes the tapped coupon object itself as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var container = new StackLayout
                {
                    Padding = new Thickness(0),
                    Spacing = 0,
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The recognizer is on the container that wraps the grid, so a tap anywhere inside
                // the card's padding triggers the selection.
                container.GestureRecognizers.Add(tapGesture);
                container.Children.Add(grid);

                var frame = new ExtendedFrame
                {
                    Padding = new Thickness(15, 20, 15, 15),
                    Margin = new Thickness(0),
                    OutlineColor = (Color)Application.Current.Resources["TalsaliaBorderColor"],
                    Content = container
                };
                // A 1-unit outline with no shadow, set through ExtendedFrame's bindable properties
                // rather than plain setters.
                frame.SetValue(ExtendedFrame.BorderWidthProperty, 1f);
                frame.SetValue(ExtendedFrame.HasShadowProperty, false);

                return frame;
            }
        }
    }
}
