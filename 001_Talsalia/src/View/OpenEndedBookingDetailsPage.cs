/*
 * Builds the booking details page in code rather than markup. InitializeComponent fills a
 * page-level resource dictionary, binds the page's BindingContext to the OpenEndedBookingDetailsVM
 * property of the "Locator" resource, and stacks the sections inside a scroll view: the lot
 * header, rating, start/end times, price, cost bearer and car details. Most text and visibility
 * are bound to the view model or its ReservationData. The helper methods build the repeated
 * pieces. GetStaticResource resolves every style, color and converter key, so Resources must be
 * assigned before any lookup.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using Talsalia.Converters;
using Talsalia.Resource;
using Talsalia.View.Controls;
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class OpenEndedBookingDetailsPage : BindableContentPage
    {
        private CachedImage parkingLotImage;
        private Image NavigationImage;

        /// <summary>
        /// The header's AbsoluteLayout gives the image and the info box full proportional width and
        /// auto-size height (-1). The image sits at y 0 and the box at y 1, so the box overlays the
        /// image's bottom edge.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("StringToVisibilityConverter", new StringToVisibiltyConverter());
            Resources.Add("NegationConverter", new NegationConverter());

            Style = (Style)GetStaticResource("TalsaliaContentPageStyle");
            SetBinding(BindingContextProperty, new Binding("OpenEndedBookingDetailsVM", source: GetStaticResource("Locator")));
            SetBinding(TitleProperty, new Binding("ReservationData.ParkingLotName"));
            SetBinding(IsBusyProperty, new Binding("IsBusy"));
            Padding = new Thickness(0, 0, 0, 0);

            var closeToolbarItem = new BindableToolbarItem { Text = TalsaliaResources.DoneButtonText };
            closeToolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("CloseCommand"));
            closeToolbarItem.SetBinding(BindableToolbarItem.IsVisibleProperty, new Binding("IsModal", BindingMode.TwoWay));
            ToolbarItems.Add(closeToolbarItem);

            var helpToolbarItem = new ToolbarItem { Text = TalsaliaResources.HelpCommandText };
            helpToolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("HelpCommand"));
            ToolbarItems.Add(helpToolbarItem);

            var content = new ScrollView();
            var sl = new StackLayout { Spacing = 0 };

            // Header: lot image with name, address and navigation overlay
            var headerLayout = new AbsoluteLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

            parkingLotImage = new CachedImage
            {
                StyleId = "parkingLotImage",
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                HeightRequest = 180,
                CacheDuration = TimeSpan.FromDays(14)
            };
            AbsoluteLayout.SetLayoutFlags(parkingLotImage, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(parkingLotImage, new Rectangle(0, 0, 1, -1));
            parkingLotImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationData.ParkingLotDefaultImageUrl", converter: (IValueConverter)GetStaticResource("StringToVisibilityConverter")));
            parkingLotImage.SetBinding(CachedImage.SourceProperty, new Binding("ReservationData.ParkingLotDefaultImageUrl"));
            headerLayout.Children.Add(parkingLotImage);

            var lotInfoBoxGrid = new Grid
            {
                Padding = new Thickness(10, 10, 10, 10),
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = (Color)GetStaticResource("TalsaliaTransparentGreyColor")
            };
            AbsoluteLayout.SetLayoutFlags(lotInfoBoxGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(lotInfoBoxGrid, new Rectangle(0, 1, 1, -1));
            lotInfoBoxGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            lotInfoBoxGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var navigationStack = new StackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(navigationStack, 0);
            navigationStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationData.ParkingLotAddress.HasGeoLocation"));

            NavigationImage = new Image
            {
                StyleId = "NavigationImage",
                Source = ImageSource.FromFile("navigation_circle.png")
            };
            NavigationImage.GestureRecognizers.Add(CreateNavigateTapRecognizer());
            navigationStack.Children.Add(NavigationImage);

            var navigationInstructionsFrame = new ExtendedFrame
            {
                OutlineColor = (Color)GetStaticResource("TalsaliaGreenColor"),
                BackgroundColor = (Color)GetStaticResource("TalsaliaGreenColor")
            };
            navigationInstructionsFrame.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(3));
            navigationInstructionsFrame.SetValue(ExtendedFrame.HasShadowProperty, false);
            navigationInstructionsFrame.SetValue(ExtendedFrame.CornerRadiusProperty, 3f);
            navigationInstructionsFrame.GestureRecognizers.Add(CreateNavigateTapRecognizer());

            var navigationLabel = new Label
            {
                Text = TalsaliaResources.NavigationLabelText,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                InputTransparent = true,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };
            navigationInstructionsFrame.SetValue(ContentView.ContentProperty, navigationLabel);
            navigationStack.Children.Add(navigationInstructionsFrame);
            lotInfoBoxGrid.Children.Add(navigationStack);

            var parkingLotNameSl = new StackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(parkingLotNameSl, 1);
            parkingLotNameSl.GestureRecognizers.Add(CreateNavigateTapRecognizer());

            var lotNameLbl = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };
            lotNameLbl.SetBinding(Label.TextProperty, new Binding("ReservationData.ParkingLotName"));
            parkingLotNameSl.Children.Add(lotNameLbl);

            var lotAddressLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.White
            };
            lotAddressLabel.SetBinding(Label.TextProperty, new Binding("ReservationData.ParkingLotAddress.FormattedAddress"));
            parkingLotNameSl.Children.Add(lotAddressLabel);
            lotInfoBoxGrid.Children.Add(parkingLotNameSl);

            headerLayout.Children.Add(lotInfoBoxGrid);
            sl.Children.Add(headerLayout);

            sl.Children.Add(CreateSeparator("FormSeparator"));

            // Rating
            var ratingSectionSl = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Margin = new Thickness(0)
            };
            ratingSectionSl.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationData.IsRatingEnabled"));

            var ratingStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Margin = new Thickness(0, 15, 0, 0)
            };
            ratingStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationData.IsFinishedOrCancelled"));

            var rateLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            rateLabel.SetBinding(Label.TextProperty, new Binding("PleaseRateYourParkingText"));
            ratingStack.Children.Add(rateLabel);

            var ratingControl = new RatingControl();
            ratingControl.SetBinding(RatingControl.RatingProperty, new Binding("ReservationData.RatingByDriver"));
            ratingControl.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(30, 5, 30, 15));
            ratingControl.SetBinding(RatingControl.IsReadOnlyProperty, new Binding("IsRatingEnabled", converter: (IValueConverter)GetStaticResource("NegationConverter")));
            ratingControl.SetBinding(RatingControl.RateCommandProperty, new Binding("RateCommand"));
            ratingControl.SetValue(RatingControl.StarImageProperty, ImageSource.FromFile("star_selected.png"));
            ratingControl.SetValue(RatingControl.BlankImageProperty, ImageSource.FromFile("star_outline.png"));
            ratingStack.Children.Add(ratingControl);

            ratingStack.Children.Add(CreateSeparator("FormSeparator"));
            ratingSectionSl.Children.Add(ratingStack);
            sl.Children.Add(ratingSectionSl);

            // Real parking data header
            var realParkingDataHeaderStack = new StackLayout { Style = (Style)GetStaticResource("SettingsBlockHeaderStyle") };
            var realParkingDataHeaderLabel = new Label
            {
                Style = (Style)GetStaticResource("SettingsBlockHeaderLabelStyle"),
                Text = TalsaliaResources.RealParkingDataLabelText
            };
            realParkingDataHeaderStack.Children.Add(realParkingDataHeaderLabel);
            sl.Children.Add(realParkingDataHeaderStack);

            sl.Children.Add(CreateSeparator("FormHeaderSeparator"));

            // Start / end
            var startEndGrid = new Grid { Padding = new Thickness(10, 5, 10, 5) };
            startEndGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            startEndGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            startEndGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            startEndGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            startEndGrid.Children.Add(CreateDateColumn(0, TalsaliaResources.StartLabelText, "StartDateText", "StartTimeText"));

            var startEndDivider = new BoxView
            {
                WidthRequest = 0.5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Color = (Color)GetStaticResource("TalsaliaBorderColor")
            };
            Grid.SetColumn(startEndDivider, 1);
            startEndGrid.Children.Add(startEndDivider);

            startEndGrid.Children.Add(CreateDateColumn(2, TalsaliaResources.ToLabelText, "EndDateText", "EndTimeText"));
            sl.Children.Add(startEndGrid);

            sl.Children.Add(CreateSeparator("FormSeparator"));

            // Real price
            var realPriceSl = new StackLayout { Style = (Style)GetStaticResource("SettingsContentBlockStyle") };
            realPriceSl.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationData.HasRealPrice"));
            var realPriceLabel = new Label
            {
                Style = (Style)GetStaticResource("SettingsBlockLabelStyle"),
                Text = TalsaliaResources.RealPriceLabelText
            };
            realPriceSl.Children.Add(realPriceLabel);
            var realPrice = new Label { Style = (Style)GetStaticResource("SettingsBlockRightLabelStyle") };
            realPrice.SetBinding(Label.TextProperty, new Binding("ReservationData.RealPrice", stringFormat: "{0:N0} Ft"));
            realPriceSl.Children.Add(realPrice);
            sl.Children.Add(realPriceSl);

            var realPriceSeparator = CreateSeparator("FormSeparator");
            realPriceSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationData.HasRealPrice"));
            sl.Children.Add(realPriceSeparator);

            // Total parking time
            var totalParkingTimeSl = new StackLayout { Style = (Style)GetStaticResource("SettingsContentBlockStyle") };
            var totalParkingTimeLabel = new Label
            {
                Style = (Style)GetStaticResource("SettingsBlockLabelStyle"),
                Text = TalsaliaResources.TotalParkingTimeText
            };
            totalParkingTimeSl.Children.Add(totalParkingTimeLabel);
            var totalParkingTime = new Label { Style = (Style)GetStaticResource("SettingsBlockRightLabelStyle") };
            totalParkingTime.SetBinding(Label.TextProperty, new Binding("TotalParkingTimeText"));
            totalParkingTimeSl.Children.Add(totalParkingTime);
            sl.Children.Add(totalParkingTimeSl);

            sl.Children.Add(CreateSeparator("FormSeparator"));

            // Cost bearer
            var costBearerSl = new StackLayout { Style = (Style)GetStaticResource("SettingsContentBlockStyle") };
            costBearerSl.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationData.IsCostBearedByCompany"));
            var costBearerLabel = new Label
            {
                Style = (Style)GetStaticResource("SettingsBlockLabelStyle"),
                Text = TalsaliaResources.CostBearerLabelText
            };
            costBearerSl.Children.Add(costBearerLabel);
            var companyName = new Label { Style = (Style)GetStaticResource("SettingsBlockRightLabelStyle") };
            companyName.SetBinding(Label.TextProperty, new Binding("ReservationData.CompanyName"));
            costBearerSl.Children.Add(companyName);
            sl.Children.Add(costBearerSl);

            var costBearerSeparator = CreateSeparator("FormSeparator");
            costBearerSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReservationData.IsCostBearedByCompany"));
            sl.Children.Add(costBearerSeparator);

            // Car details
            var streetParkingTitleSl = new StackLayout { Style = (Style)GetStaticResource("SettingsBlockHeaderStyle") };
            streetParkingTitleSl.SetBinding(VisualElement.IsVisibleProperty, CreateLicensePlateVisibilityBinding());
            var streetParkingTitle = new Label
            {
                Style = (Style)GetStaticResource("SettingsBlockHeaderLabelStyle"),
                Text = TalsaliaResources.StreetParkingCarDetailsLabelText
            };
            streetParkingTitleSl.Children.Add(streetParkingTitle);
            sl.Children.Add(streetParkingTitleSl);

            var carDetailsHeaderSeparator = CreateSeparator("FormHeaderSeparator");
            carDetailsHeaderSeparator.SetBinding(VisualElement.IsVisibleProperty, CreateLicensePlateVisibilityBinding());
            sl.Children.Add(carDetailsHeaderSeparator);

            var licensePlateSl = new StackLayout { Style = (Style)GetStaticResource("SettingsContentBlockStyle") };
            licensePlateSl.SetBinding(VisualElement.IsVisibleProperty, CreateLicensePlateVisibilityBinding());
            var licensePlateLabel = new Label
            {
                Style = (Style)GetStaticResource("SettingsBlockLabelStyle"),
                Text = TalsaliaResources.LicensePlateLabelText
            };
            licensePlateSl.Children.Add(licensePlateLabel);
            var licensePlate = new Label { Style = (Style)GetStaticResource("SettingsBlockRightLabelStyle") };
            licensePlate.SetBinding(Label.TextProperty, new Binding("ReservationData.LicensePlate"));
            licensePlateSl.Children.Add(licensePlate);
            sl.Children.Add(licensePlateSl);

            var licensePlateSeparator = CreateSeparator("FormSeparator");
            licensePlateSeparator.SetBinding(VisualElement.IsVisibleProperty, CreateLicensePlateVisibilityBinding());
            sl.Children.Add(licensePlateSeparator);

            var carTypeSl = new StackLayout { Style = (Style)GetStaticResource("SettingsContentBlockStyle") };
            var carTypeLabel = new Label
            {
                Style = (Style)GetStaticResource("SettingsBlockLabelStyle"),
                Text = TalsaliaResources.StreetParkingCarTypeLabelText
            };
            carTypeSl.Children.Add(carTypeLabel);
            var carType = new Label { Style = (Style)GetStaticResource("SettingsBlockRightLabelStyle") };
            carType.SetBinding(Label.TextProperty, new Binding("ReservationData.CarType"));
            carTypeSl.Children.Add(carType);
            sl.Children.Add(carTypeSl);

            sl.Children.Add(CreateSeparator("FormSeparator"));

            content.Content = sl;
            Content = content;
        }

        /// <summary>
        /// Returns a column for row 0 of the start/end grid. The date label's visibility goes
        /// through StringToVisibilityConverter on the same path, while the time label has no
        /// visibility binding.
        /// </summary>
        private StackLayout CreateDateColumn(int column, string title, string datePath, string timePath)
        {
            var columnSl = new StackLayout
            {
                Padding = new Thickness(5, 10, 5, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(columnSl, column);
            Grid.SetRow(columnSl, 0);

            var titleLabel = new Label
            {
                Text = title,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)GetStaticResource("FormLabelColor")
            };
            columnSl.Children.Add(titleLabel);

            var innerSl = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var dateLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)GetStaticResource("TalsaliaPurpleColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            dateLabel.SetBinding(Label.TextProperty, new Binding(datePath));
            dateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(datePath, converter: (IValueConverter)GetStaticResource("StringToVisibilityConverter")));
            innerSl.Children.Add(dateLabel);

            var timeLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)GetStaticResource("TalsaliaPurpleColor"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            timeLabel.SetBinding(Label.TextProperty, new Binding(timePath));
            innerSl.Children.Add(timeLabel);

            columnSl.Children.Add(innerSl);
            return columnSl;
        }

        /// <summary>
        /// Creates a new recognizer on each call, one for each of the three tappable header views.
        /// </summary>
        private TapGestureRecognizer CreateNavigateTapRecognizer()
        {
            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigateToLotCommand"));
            return tapRecognizer;
        }

        /// <summary>
        /// Creates a new binding on each call, shared by the four car-detail elements so that they
        /// show and hide together.
        /// </summary>
        private Binding CreateLicensePlateVisibilityBinding()
        {
            return new Binding("ReservationData.LicensePlate", converter: (IValueConverter)GetStaticResource("StringToVisibilityConverter"));
        }

        private BoxView CreateSeparator(string styleKey)
        {
            return new BoxView { Style = (Style)GetStaticResource(styleKey) };
        }

        /// <summary>
        /// Checks the page's own Resources first, then the application's. A missing key throws, so
        /// a mistyped key fails while the page is being built.
        /// </summary>
        private object GetStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
