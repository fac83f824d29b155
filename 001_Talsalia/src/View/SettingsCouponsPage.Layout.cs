/*
 * Builds the coupon settings page in code as one scrolling stack with three sections: the user's
 * own code (with copy and share taps), an entry and button for adding a coupon, and the list of
 * owned coupons. The binding context comes from the SettingsCouponsVM property of the
 * application's "Locator" resource, and the texts, commands and lists bind to paths on it. Cards
 * in the coupon list are built per item by CouponTemplateLoader. HasCoupon shows the description
 * and list, and its negation shows the no-coupons message, so exactly one of them is visible.
 */
using Talsalia.Converters;
using Talsalia.Resource;
using Talsalia.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Talsalia.View
{
    public partial class SettingsCouponsPage : ContentPage
    {
        /// <summary>
        /// Assigned near the end of InitializeComponent and registered in the page's name scope
        /// under the same name, so it is null until that method finishes.
        /// </summary>
        private CustomEntry CouponCode;
        private StackLayout CouponList;

        /// <summary>
        /// Styles and colours are looked up in the application resources, so every key used here
        /// must already be there before this runs.
        /// </summary>
        private void InitializeComponent()
        {
            var negationConverter = new NegationConverter();
            var resources = new ResourceDictionary();
            resources.Add("StringToVisibiltyConverter", new StringToVisibiltyConverter());
            resources.Add("NegationConverter", negationConverter);
            resources.Add("SelectedItemConverter", new SelectedItemEventArgsToSelectedItemConverter());
            Resources = resources;

            Style = (Style)FindStaticResource("TalsaliaContentPageStyle");
            SetBinding(BindingContextProperty, new Binding("SettingsCouponsVM", source: FindStaticResource("Locator")));
            Title = TalsaliaResources.SettingsCouponsPageTitle;

            var helpItem = new ToolbarItem { Text = TalsaliaResources.HelpCommandText };
            helpItem.SetBinding(MenuItem.CommandProperty, "HelpCommand");
            ToolbarItems.Add(helpItem);

            Padding = new OnPlatform<Thickness> { Android = new Thickness(0, 0, 0, 0), iOS = new Thickness(0, 0, 0, 0) };

            var scrollView = new ScrollView();
            var contentBackground = new OnPlatform<Color> { iOS = (Color)FindStaticResource("TalsaliaPanelSeparatorColor") };
            var contentStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 20),
                BackgroundColor = contentBackground
            };

            // My coupon code
            var myCodeHeader = new StackLayout { Style = (Style)FindStaticResource("SettingsBlockHeaderStyle") };
            myCodeHeader.Children.Add(new Label
            {
                Style = (Style)FindStaticResource("SettingsBlockHeaderLabelStyle"),
                Text = TalsaliaResources.SettingsMyCouponCodeLabelText
            });
            contentStack.Children.Add(myCodeHeader);
            contentStack.Children.Add(new BoxView { Style = (Style)FindStaticResource("FormHeaderSeparator") });

            var myCodeBlock = new StackLayout
            {
                Style = (Style)FindStaticResource("SettingsBlockStyle"),
                Spacing = 20,
                Padding = new Thickness(15, 20, 15, 0)
            };

            var howItWorksStack = new StackLayout { Spacing = 15 };
            howItWorksStack.Children.Add(new Label
            {
                TextColor = (Color)FindStaticResource("TalsaliaPurpleColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = TalsaliaResources.SettingsCouponsGetFreeCouponsText
            });
            var howItWorksLabel = new Label
            {
                TextColor = (Color)FindStaticResource("FormLabelColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            howItWorksLabel.SetBinding(Label.TextProperty, "CouponData.CouponHowItWorks");
            howItWorksStack.Children.Add(howItWorksLabel);
            myCodeBlock.Children.Add(howItWorksStack);

            var codeFrame = new ExtendedFrame();
            codeFrame.SetValue(ExtendedFrame.BorderWidthProperty, 1f);
            codeFrame.SetValue(ExtendedFrame.HasShadowProperty, false);
            codeFrame.Padding = new Thickness(15);
            codeFrame.OutlineColor = (Color)FindStaticResource("TalsaliaBorderColor");

            var codeRow = new StackLayout { Orientation = StackOrientation.Horizontal };

            var myCodeLabel = new Label
            {
                Style = (Style)FindStaticResource("SettingsBlockLabelStyle"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)FindStaticResource("TalsaliaPurpleColor")
            };
            myCodeLabel.SetBinding(Label.TextProperty, "CouponData.MyCouponCode");
            codeRow.Children.Add(myCodeLabel);

            var copyLabel = new Label
            {
                Style = (Style)FindStaticResource("SettingsBlockLabelStyle"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 0, 10, 0),
                TextColor = (Color)FindStaticResource("TalsaliaPurpleColor"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Text = TalsaliaResources.CopyText
            };
            var copyTap = new TapGestureRecognizer();
            copyTap.SetBinding(TapGestureRecognizer.CommandProperty, "CopyCouponCommand");
            copyLabel.GestureRecognizers.Add(copyTap);
            codeRow.Children.Add(copyLabel);

            var shareImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                HeightRequest = 30,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 5, 0),
                Source = "settings_share.png"
            };
            var shareTap = new TapGestureRecognizer();
            shareTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShareCouponCommand");
            shareImage.GestureRecognizers.Add(shareTap);
            codeRow.Children.Add(shareImage);

            codeFrame.Content = codeRow;
            myCodeBlock.Children.Add(codeFrame);
            contentStack.Children.Add(myCodeBlock);

            var registeredBlock = new StackLayout
            {
                Style = (Style)FindStaticResource("SettingsBlockStyle"),
                Padding = new Thickness(15, 10, 15, 20)
            };
            var registeredLabel = new Label
            {
                Style = (Style)FindStaticResource("SettingsBlockLabelStyle"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            registeredLabel.SetBinding(Label.TextProperty, "CouponData.UsersRegisteredWithYourCouponText");
            registeredBlock.Children.Add(registeredLabel);
            contentStack.Children.Add(registeredBlock);

            // Add new coupon
            var addCouponHeader = new StackLayout { Style = (Style)FindStaticResource("SettingsBlockHeaderStyle") };
            addCouponHeader.Children.Add(new Label
            {
                Style = (Style)FindStaticResource("SettingsBlockHeaderLabelStyle"),
                Text = TalsaliaResources.SettingsAddNewCouponLabelText
            });
            contentStack.Children.Add(addCouponHeader);
            contentStack.Children.Add(new BoxView { Style = (Style)FindStaticResource("FormHeaderSeparator") });

            var addCouponBlock = new StackLayout
            {
                Style = (Style)FindStaticResource("SettingsBlockStyle"),
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15)
            };
            var couponEntry = new CustomEntry
            {
                Style = (Style)FindStaticResource("SettingsBlockEntryStyle"),
                Placeholder = TalsaliaResources.AddCouponPlaceholder,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 15, 0),
                MaxLength = 10,
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter)
            };
            couponEntry.SetBinding(Entry.TextProperty, "NewCouponCode");
            addCouponBlock.Children.Add(couponEntry);

            var addCouponButton = new Button
            {
                Text = TalsaliaResources.AddCouponCodeButtonText,
                Style = (Style)FindStaticResource("TalsaliaPrimaryButtonStyle"),
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 110,
                Margin = new Thickness(0, 0, 5, 0)
            };
            addCouponButton.SetBinding(Button.CommandProperty, "AddNewCouponCommand");
            addCouponBlock.Children.Add(addCouponButton);
            contentStack.Children.Add(addCouponBlock);

            // My coupons
            var myCouponsHeader = new StackLayout { Style = (Style)FindStaticResource("SettingsBlockHeaderStyle") };
            myCouponsHeader.Children.Add(new Label
            {
                Style = (Style)FindStaticResource("SettingsBlockHeaderLabelStyle"),
                Text = TalsaliaResources.SettingsMyCouponsLabelText
            });
            contentStack.Children.Add(myCouponsHeader);
            contentStack.Children.Add(new BoxView { Style = (Style)FindStaticResource("FormHeaderSeparator") });

            var descriptionBlock = new StackLayout { Style = (Style)FindStaticResource("SettingsBlockStyle") };
            descriptionBlock.SetBinding(VisualElement.IsVisibleProperty, "HasCoupon");
            var descriptionFrame = new CustomFrameWithIcon
            {
                Margin = new Thickness(0, 10, 0, 5)
            };
            descriptionFrame.SetValue(CustomFrameWithIcon.MessageProperty, TalsaliaResources.SettingsMyCouponsDescriptionText);
            descriptionFrame.OutlineColor = (Color)FindStaticResource("TalsaliaBorderColor");
            descriptionFrame.TextColor = (Color)FindStaticResource("TalsaliaGreyColor");
            descriptionFrame.SetValue(CustomFrameWithIcon.ImageSrcProperty, "warning_grey_icon.png");
            descriptionBlock.Children.Add(descriptionFrame);
            contentStack.Children.Add(descriptionBlock);

            var couponTemplate = new DataTemplate();
            var couponList = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Style = (Style)FindStaticResource("SettingsBlockStyle"),
                Margin = new Thickness(0),
                Spacing = 10
            };
            couponList.SetBinding(BindableLayout.ItemsSourceProperty, "CouponData.MyCoupons");
            couponList.SetBinding(VisualElement.IsVisibleProperty, "HasCoupon");
            var couponTemplateLoader = new CouponTemplateLoader();
            couponTemplateLoader.parentValues = new object[] { couponTemplate, couponList, contentStack, scrollView, this };
            couponTemplateLoader.root = this;
            ((IDataTemplate)couponTemplate).LoadTemplate = couponTemplateLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(couponList, couponTemplate);
            contentStack.Children.Add(couponList);

            var noCouponsBlock = new StackLayout { Style = (Style)FindStaticResource("SettingsBlockStyle") };
            noCouponsBlock.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasCoupon", converter: negationConverter));
            noCouponsBlock.Children.Add(new Label
            {
                Style = (Style)FindStaticResource("SettingsBlockLabelStyle"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = TalsaliaResources.SettingsMyCouponsNoCoupons,
                Margin = new Thickness(0, 10, 0, 15)
            });
            contentStack.Children.Add(noCouponsBlock);

            var nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            ((INameScope)nameScope).RegisterName("CouponCode", couponEntry);
            if (couponEntry.StyleId == null)
                couponEntry.StyleId = "CouponCode";
            ((INameScope)nameScope).RegisterName("CouponList", couponList);
            if (couponList.StyleId == null)
                couponList.StyleId = "CouponList";
            CouponCode = couponEntry;
            CouponList = couponList;

            scrollView.Content = contentStack;
            Content = scrollView;
        }

        /// <summary>
        /// Builds the coupon cards of CouponList. parentValues holds the template's parents (the
        /// template, the list, the content stack, the scroll view and the page) and root the page,
        /// as a XAML-compiled template loader keeps them.
        /// </summary>
        private sealed class CouponTemplateLoader
        {
            internal object[] parentValues;
            internal SettingsCouponsPage root;

            /// <summary>
            /// Invoked by the coupon DataTemplate for each coupon item and returns a fresh card
            /// each time. Its bindings resolve against that coupon, not against the view model.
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
                // N0 rounds to a whole number and adds the current culture's group separator, so
                // 12500.4 shows as "12,500 Ft" under en-US.
                valueLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:N0} Ft"));

                var codeStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    Spacing = 2,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { codeLabel, valueLabel }
                };
                // The code and value take column 0 across rows 0 and 1. They sit to the left of
                // both the validity dates and the service icons.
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
                // The same value is formatted twice, as a culture short date followed by 24-hour
                // time, so ValidFrom must be a date-time value.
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
                // Validity takes column 1 of row 0, and the service icons sit below it in row 1 of
                // the same column.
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
                // When HasServiceRestriction is false the whole icon row is hidden, but its Auto
                // row still exists with no visible content.
                serviceTypesStack.SetBinding(VisualElement.IsVisibleProperty, "HasServiceRestriction");
                serviceTypesStack.SetBinding(BindableLayout.ItemsSourceProperty, "ServiceTypes");
                // Each service type is drawn as its icon inside this horizontal stack.
                BindableLayout.SetItemTemplate(serviceTypesStack, new DataTemplate(() =>
                {
                    var serviceIcon = new Image { HeightRequest = 20, WidthRequest = 20, Margin = new Thickness(5, 0, 0, 0) };
                    // Each item in ServiceTypes must expose an Image property usable as an image
                    // source.
                    serviceIcon.SetBinding(Image.SourceProperty, "Image");
                    return serviceIcon;
                }));

                var parkingLotRestriction = new ErrorFrame
                {
                    Margin = new Thickness(0, 5)
                };
                // Spans both columns in row 2, so the restriction warning runs the full card width
                // under everything else.
                Grid.SetColumn(parkingLotRestriction, 0);
                Grid.SetColumnSpan(parkingLotRestriction, 2);
                Grid.SetRow(parkingLotRestriction, 2);
                parkingLotRestriction.SetBinding(VisualElement.IsVisibleProperty, "HasParkingLotRestriction");
                parkingLotRestriction.SetValue(CustomFrameWithIcon.MessageProperty, TalsaliaResources.SettingsCouponParkingLotRestrictionText);

                // All three rows are Auto. The star column 0 takes whatever width the Auto column
                // 1 leaves after sizing to the validity text.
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
                // The card's binding context is the coupon, so the command is taken explicitly
                // from the Locator's view model. The parameter "." passes the tapped coupon
                // itself.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SettingsCouponsVM.SelectCouponCommand", source: Application.Current.Resources["Locator"]));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var container = new StackLayout
                {
                    Padding = new Thickness(0),
                    Spacing = 0,
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The recognizer is on the container holding the grid, so a tap anywhere inside
                // the card's padding area reaches the same command.
                container.GestureRecognizers.Add(tapGesture);
                container.Children.Add(grid);

                var frame = new ExtendedFrame
                {
                    Padding = new Thickness(15, 20, 15, 15),
                    Margin = new Thickness(0),
                    OutlineColor = (Color)Application.Current.Resources["TalsaliaBorderColor"],
                    Content = container
                };
                // Matches the own-code frame: a 1-unit border and no shadow.
                frame.SetValue(ExtendedFrame.BorderWidthProperty, 1f);
                frame.SetValue(ExtendedFrame.HasShadowProperty, false);

                return frame;
            }
        }

        /// <summary>
        /// Reads only Application.Current.Resources, never the page's own Resources set in
        /// InitializeComponent. A missing key makes the ResourceDictionary indexer throw instead of
        /// returning null.
        /// </summary>
        private static object FindStaticResource(string key)
        {
            return Application.Current.Resources[key];
        }
    }
}
