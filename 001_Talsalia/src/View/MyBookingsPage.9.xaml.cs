/*
 * Shows the user's bookings in a list whose rows are built in code, plus a button that opens the
 * QR scanner. The constructor resolves the view model from the MvvmLight container and makes it
 * the binding context. It also points the list's refresh action at that view model's update
 * command, so the page's data and its refresh logic come from the same object. Each row binds its
 * labels by name to BookingModel properties on the item the list assigns to that row.
 */
using GalaSoft.MvvmLight.Ioc;
using Talsalia.Data.WebApiModel;
using Talsalia.Resource;
using Talsalia.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MyBookingsPage : BindableContentPage
    {
        /// <summary>
        /// Keeps a typed reference to the view model so the constructor can read its command
        /// without casting BindingContext back.
        /// </summary>
        private readonly MyBookingsViewModel myBookingsViewModel;

        public MyBookingsPage()
        {
            // Must run first because it creates the XAML-named elements HeaderView, MyListView and
            // ScanCode. Before it they are null, and the lines below would throw.
            InitializeComponent();
            BindingContext = myBookingsViewModel = SimpleIoc.Default.GetInstance<MyBookingsViewModel>();
            HeaderView.PageTitle = TalsaliaResources.MyBookingHeaderText;

            MyListView.ItemTemplate = LoadDataTemplate();
            // The list runs this command whenever a refresh is requested, so reloading bookings is
            // handled entirely by the view model.
            MyListView.RefreshCommand = myBookingsViewModel.UpdateBookingListCommand;

            ScanCode.Click += ScanCodeButton_Click;
        }

        private async void ScanCodeButton_Click(object sender, EventArgs e)
        {
            // The scanner opens in its Scanning mode and is pushed onto this page's navigation
            // stack, above the bookings list.
            var page = new QRScanPage(QRScanPage.QrScanPageType.Scanning);
            await Navigation.PushAsync(page);
        }

        private DataTemplate LoadDataTemplate()
        {
            // The lambda is a factory that runs once for each cell the list creates. Each cell's
            // binding context becomes that row's item, so every name-based binding below resolves
            // against a BookingModel.
            var result = new DataTemplate(() =>
            {
                return new ViewCell()
                {
                    View = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Children =
                        {
                            new Grid()
                            {
                                // Column 0 is star-sized and takes whatever width is left. Column
                                // 1 is auto-sized to its content, so the right-hand block keeps
                                // its natural width.
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = new Thickness(15, 10, 10, 10),
                                Padding = new Thickness(0),
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                                },
                                RowDefinitions =
                                {
                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                                },
                                Children =
                                {
                                    new StackLayout()
                                    {
                                        // This left block has no explicit position, so it lands in
                                        // cell 0,0. Its price label uses "{0:N0} Ft": 12500 shows
                                        // as "12,500 Ft" under an en-US culture, grouped with no
                                        // decimals. The FormLabelColor resource must exist and be
                                        // a Color, or the cast throws when a row is built.
                                        Spacing = 0,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                        Children =
                                        {
                                            new Label{FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center}.Bind(Label.TextProperty, nameof(BookingModel.ParkingLotName)),
                                            new Label{FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), HorizontalOptions=LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.End, LineBreakMode = LineBreakMode.NoWrap, TextColor = (Color)Application.Current.Resources["FormLabelColor"]}.Bind(Label.TextProperty, nameof(BookingModel.TotalGrossPrice), stringFormat: "{0:N0} Ft")
                                        }
                                    },
                                    {
                                        new StackLayout()
                                        {
                                            // The "}, 1, 0" after this block uses the Add(view,
                                            // left, top) overload, placing it in column 1, row 0.
                                            // It shows a fixed resource label above the end date
                                            // and end time, laid out side by side.
                                            Spacing = 0,
                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                            Children =
                                            {
                                                new Label{FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), HorizontalOptions=LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.End, LineBreakMode = LineBreakMode.NoWrap, TextColor = (Color)Application.Current.Resources["FormLabelColor"], Text =  TalsaliaResources.ChargingProcessLabelText},
                                                new StackLayout(){Orientation= StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.EndAndExpand, Children = {
                                                    new Label{FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), HorizontalOptions=LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.End, LineBreakMode = LineBreakMode.NoWrap, TextColor = (Color)Application.Current.Resources["FormLabelColor"]}.Bind(Label.TextProperty, nameof(BookingModel.EndDateString)),
                                                    new Label{FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), HorizontalOptions=LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.End, LineBreakMode = LineBreakMode.NoWrap, TextColor = (Color)Application.Current.Resources["FormLabelColor"]}.Bind(Label.TextProperty, nameof(BookingModel.EndTimeString))
                                                }}
                                            }
                                        }, 1, 0
                                    }
                                }
                            },
                            new BoxView{Style = (Style)Application.Current.Resources["FormSeparator"]}
                        }
                    }
                };
            });
            // Nothing is built yet. Each grid and the FormSeparator BoxView drawn under it are
            // created only when the list asks for a cell.
            return result;
        }
    }
}
