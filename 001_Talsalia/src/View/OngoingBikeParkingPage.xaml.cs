/*
 * Builds the ongoing bike parking page in code: a lot header, elapsed time, estimated price, an
 * end parking button, optional detail rows and a price list, all bound to the view model taken
 * from the "Locator" resource. Rows for optional values are hidden through visibility converters.
 */
using System;
using FFImageLoading.Forms;
using GalaSoft.MvvmLight.Command;
using Talsalia.Converters;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.View.Controls;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OngoingBikeParkingPage : BindableContentPage
    {
        private StackLayout PriceList;

        private void InitializeComponent()
        {
            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var content = new StackLayout { Spacing = 0 };

            var stringToVisibilityConverter = new StringToVisibiltyConverter();
            var nullableToVisibilityConverter = new NullableToVisibiltyConverter();
            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("StringToVisibilityConverter", stringToVisibilityConverter);
            resources.Add("NullableToVisibilityConverter", nullableToVisibilityConverter);
            var closingSoonConverter = new BooleanToColorConverter
            {
                TrueColor = FindColor("TalsaliaRedColor"),
                FalseColor = FindColor("TalsaliaPurpleColor")
            };
            resources.Add("ClosingSoonConverter", closingSoonConverter);

            Style = FindStyle("TalsaliaContentPageStyle");
            SetBinding(BindingContextProperty, new Binding("OngoingBikeParkingVM", source: FindResource("Locator")));
            Title = TalsaliaResources.OngoingBikeParkingPageTitle;
            SetBinding(IsBusyProperty, new Binding("IsBusy"));
            Padding = new Thickness(0);

            // Header with the lot image and the lot information
            var header = new AbsoluteLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

            var lotImage = new CachedImage
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                HeightRequest = 180,
                CacheDuration = TimeSpan.FromDays(14)
            };
            AbsoluteLayout.SetLayoutFlags(lotImage, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(lotImage, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
            lotImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.ParkingLotDefaultImageUrl", converter: stringToVisibilityConverter));
            lotImage.SetBinding(CachedImage.SourceProperty, new Binding("ReservationDetails.ParkingLotDefaultImageUrl"));
            header.Children.Add(lotImage);

            var lotInfoGrid = new Grid
            {
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = FindColor("TalsaliaTransparentGreyColor"),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            AbsoluteLayout.SetLayoutFlags(lotInfoGrid, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(lotInfoGrid, new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize));

            var navigationStack = new StackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(navigationStack, 0);
            navigationStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.ParkingLotAddress.HasGeoLocation"));

            var navigationImage = new Image { Source = "navigation_circle.png" };
            navigationImage.GestureRecognizers.Add(CreateNavigateToLotTap());
            navigationStack.Children.Add(navigationImage);

            var navigationFrame = new ExtendedFrame
            {
                OutlineColor = FindColor("TalsaliaGreenColor"),
                BackgroundColor = FindColor("TalsaliaGreenColor"),
                Padding = new Thickness(3),
                HasShadow = false,
                CornerRadius = 3f
            };
            navigationFrame.GestureRecognizers.Add(CreateNavigateToLotTap());
            navigationFrame.Content = new Label
            {
                Text = TalsaliaResources.NavigationLabelText,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                InputTransparent = true,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };
            navigationStack.Children.Add(navigationFrame);
            lotInfoGrid.Children.Add(navigationStack);

            var lotNameStack = new StackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(lotNameStack, 1);
            lotNameStack.GestureRecognizers.Add(CreateNavigateToLotTap());

            var lotNameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };
            lotNameLabel.SetBinding(Label.TextProperty, new Binding("ReservationDetails.ParkingLotName"));
            lotNameStack.Children.Add(lotNameLabel);

            var lotAddressLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.White
            };
            lotAddressLabel.SetBinding(Label.TextProperty, new Binding("ReservationDetails.ParkingLotAddress.FormattedAddress"));
            lotNameStack.Children.Add(lotAddressLabel);
            lotInfoGrid.Children.Add(lotNameStack);

            header.Children.Add(lotInfoGrid);
            content.Children.Add(header);

            // Elapsed time
            var elapsedStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Margin = new Thickness(0, 20, 0, 0)
            };
            elapsedStack.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = FindColor("FormLabelColor"),
                Text = TalsaliaResources.ElapsedTime
            });
            var elapsedLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 40,
                TextColor = FindColor("TalsaliaPurpleColor")
            };
            elapsedLabel.SetBinding(Label.TextProperty, new Binding("ParkingTimeElapsedText"));
            elapsedStack.Children.Add(elapsedLabel);
            content.Children.Add(elapsedStack);

            // Estimated price
            var estimatedPriceStack = new StackLayout
            {
                Style = FindStyle("SettingsContentBlockStyle"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
            estimatedPriceStack.Children.Add(new Label
            {
                TextColor = FindColor("TalsaliaPurpleColor"),
                Text = TalsaliaResources.EstimatedPriceLabelText,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            });
            estimatedPriceStack.Children.Add(new Label
            {
                TextColor = FindColor("TalsaliaPurpleColor"),
                Text = ": ",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            });
            var estimatedPriceLabel = new Label
            {
                TextColor = FindColor("TalsaliaPurpleColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            estimatedPriceLabel.SetBinding(Label.TextProperty, new Binding("EstimatedPriceText"));
            estimatedPriceStack.Children.Add(estimatedPriceLabel);
            content.Children.Add(estimatedPriceStack);

            // End parking
            var endParkingStack = new StackLayout
            {
                Padding = new Thickness(15, 10, 15, 10),
                Margin = new Thickness(0)
            };
            var endParkingButton = new Button
            {
                Text = TalsaliaResources.EndParkingButtonText,
                Style = FindStyle("TalsaliaPrimaryButtonStyle")
            };
            endParkingButton.SetBinding(Button.CommandProperty, new Binding("FinishBikeParkingCommand"));
            endParkingStack.Children.Add(endParkingButton);
            content.Children.Add(endParkingStack);

            content.Children.Add(CreateSeparator("FormSeparator"));

            // Position
            var positionStack = new StackLayout { Style = FindStyle("SettingsContentBlockStyle") };
            positionStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.PositionIdentification", converter: stringToVisibilityConverter));
            positionStack.Children.Add(new Label
            {
                Style = FindStyle("SettingsBlockLabelStyle"),
                Text = TalsaliaResources.PositionLabelText
            });
            var positionLabel = new Label { Style = FindStyle("SettingsBlockRightLabelStyle") };
            positionLabel.SetBinding(Label.TextProperty, new Binding("ReservationDetails.PositionIdentification"));
            positionStack.Children.Add(positionLabel);
            content.Children.Add(positionStack);

            var positionSeparator = CreateSeparator("FormSeparator");
            positionSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.PositionIdentification", converter: stringToVisibilityConverter));
            content.Children.Add(positionSeparator);

            // Start
            var startStack = new StackLayout { Style = FindStyle("SettingsContentBlockStyle") };
            startStack.Children.Add(new Label
            {
                Style = FindStyle("SettingsBlockLabelStyle"),
                Text = TalsaliaResources.StartLabelText
            });
            var startLabel = new Label { Style = FindStyle("SettingsBlockRightLabelStyle") };
            startLabel.SetBinding(Label.TextProperty, new Binding("StartDateText"));
            startStack.Children.Add(startLabel);
            content.Children.Add(startStack);

            content.Children.Add(CreateSeparator("FormSeparator"));

            // Available until
            var availableUntilStack = new StackLayout { Style = FindStyle("SettingsContentBlockStyle") };
            availableUntilStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.AvailableUntil", converter: nullableToVisibilityConverter));
            availableUntilStack.Children.Add(new Label
            {
                Style = FindStyle("SettingsBlockLabelStyle"),
                Text = TalsaliaResources.AvailableUntilText
            });
            var availableUntilValueStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var availableUntilLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center
            };
            availableUntilLabel.SetBinding(Label.TextProperty, new Binding("ReservationDetails.AvailableUntil", stringFormat: "{0:d} {0:HH:mm}"));
            availableUntilLabel.SetBinding(Label.TextColorProperty, new Binding("IsClosingSoon", converter: closingSoonConverter));
            availableUntilValueStack.Children.Add(availableUntilLabel);
            availableUntilStack.Children.Add(availableUntilValueStack);
            content.Children.Add(availableUntilStack);

            var availableUntilSeparator = CreateSeparator("FormSeparator");
            availableUntilSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.AvailableUntil", converter: nullableToVisibilityConverter));
            content.Children.Add(availableUntilSeparator);

            // Pricing type
            var pricingStack = new StackLayout { Style = FindStyle("SettingsContentBlockStyle") };
            pricingStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.PricingTypeText", converter: nullableToVisibilityConverter));
            pricingStack.Children.Add(new Label
            {
                Style = FindStyle("SettingsBlockLabelStyle"),
                Text = TalsaliaResources.PricingLabelText
            });
            var pricingLabel = new Label { Style = FindStyle("SettingsBlockRightLabelStyle") };
            pricingLabel.SetBinding(Label.TextProperty, new Binding("ReservationDetails.PricingTypeText"));
            pricingStack.Children.Add(pricingLabel);
            content.Children.Add(pricingStack);

            var pricingSeparator = CreateSeparator("FormSeparator");
            pricingSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.PricingTypeText", converter: nullableToVisibilityConverter));
            content.Children.Add(pricingSeparator);

            // Cost bearer
            var costBearerStack = new StackLayout { Style = FindStyle("SettingsContentBlockStyle") };
            costBearerStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.IsCostBearedByCompany"));
            costBearerStack.Children.Add(new Label
            {
                Style = FindStyle("SettingsBlockLabelStyle"),
                Text = TalsaliaResources.CostBearerLabelText
            });
            var companyNameLabel = new Label { Style = FindStyle("SettingsBlockRightLabelStyle") };
            companyNameLabel.SetBinding(Label.TextProperty, new Binding("ReservationDetails.CompanyName"));
            costBearerStack.Children.Add(companyNameLabel);
            content.Children.Add(costBearerStack);

            var costBearerSeparator = CreateSeparator("FormSeparator");
            costBearerSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.IsCostBearedByCompany"));
            content.Children.Add(costBearerSeparator);

            // Price list header
            var priceHeaderStack = new StackLayout
            {
                Style = FindStyle("SettingsBlockHeaderStyle"),
                Orientation = StackOrientation.Horizontal
            };
            priceHeaderStack.Children.Add(new Label
            {
                Text = TalsaliaResources.EstimatedPriceLabelText,
                Style = FindStyle("SettingsBlockHeaderLabelStyle")
            });
            var freeMinsLabel = new Label
            {
                TextColor = FindColor("FormLabelColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            freeMinsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.HasFreeMins"));
            freeMinsLabel.SetBinding(Label.TextProperty, new Binding("ReservationDetails.FreeMins", stringFormat: TalsaliaResources.FirstMinsFreeText));
            priceHeaderStack.Children.Add(freeMinsLabel);
            content.Children.Add(priceHeaderStack);

            content.Children.Add(CreateSeparator("FormHeaderSeparator"));

            // Price list
            PriceList = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            PriceList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ReservationDetails.Pricing"));
            BindableLayout.SetItemTemplate(PriceList, PriceRowTemplate());
            content.Children.Add(PriceList);

            // Service fee
            var serviceFeeStack = new StackLayout { Style = FindStyle("SettingsContentBlockStyle") };
            serviceFeeStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.ServiceFee", converter: nullableToVisibilityConverter));
            serviceFeeStack.Children.Add(new Label
            {
                Style = FindStyle("SettingsBlockLabelStyle"),
                Text = TalsaliaResources.ServiceFeeLabelText
            });
            var serviceFeeLabel = new Label { Style = FindStyle("SettingsBlockRightLabelStyle") };
            serviceFeeLabel.SetBinding(Label.TextProperty, new Binding("ReservationDetails.ServiceFee", stringFormat: "+{0:N0} Ft"));
            serviceFeeStack.Children.Add(serviceFeeLabel);
            content.Children.Add(serviceFeeStack);

            var serviceFeeSeparator = CreateSeparator("FormSeparator");
            serviceFeeSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationDetails.ServiceFee", converter: nullableToVisibilityConverter));
            content.Children.Add(serviceFeeSeparator);

            scrollView.Content = content;
            Content = scrollView;
        }

        /// <summary>
        /// Each tap target gets its own recognizer, whose command binds through the BindingContext
        /// of the view it is added to.
        /// </summary>
        private static TapGestureRecognizer CreateNavigateToLotTap()
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigateToLotCommand"));
            return tap;
        }

        private BoxView CreateSeparator(string styleKey)
        {
            return new BoxView { Style = FindStyle(styleKey) };
        }

        private Style FindStyle(string key)
        {
            return (Style)FindResource(key);
        }

        private Color FindColor(string key)
        {
            return (Color)FindResource(key);
        }

        /// <summary>
        /// The page dictionary is checked first, then the application dictionary.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
