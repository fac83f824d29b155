/*
 * Acts as the tabbed root page: each time the selected tab changes, and once during construction,
 * it finds the page actually shown, logs an analytics event for that page's type and sets the
 * navigation title. The search-on-map tab gets a custom title view with a label and a two-segment
 * lot/street selector. That view is built once, cached in a field and reattached on each visit.
 * Other tabs get their title view cleared, and their page title is copied to this page's Title.
 * The selector is disabled while the shared view model is busy, and changing it runs a view model
 * command only when the choice differs from the stored setting.
 */
using System;
using Microsoft.AppCenter.Analytics;
using Talsalia.View;
using Talsalia.Converters;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.View.Controls;
using GalaSoft.MvvmLight.Ioc;
using Talsalia.ViewModel;
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class MainPage : TabbedPage
    {
        /// <summary>
        /// View model taken from the SimpleIoc container and shared by the selector's enabled
        /// binding and its change handler.
        /// </summary>
        private SearchOnMapViewModel vm;
        /// <summary>
        /// Cached search title view, created lazily on the first visit to the search tab and reused
        /// afterwards.
        /// </summary>
        private StackLayout searchOnMapTitleView;

        public MainPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);

            vm = SimpleIoc.Default.GetInstance<SearchOnMapViewModel>();

            // Subscribing before raising the change below lets the first visible tab get its title
            // without any user tab switch.
            this.CurrentPageChanged += MainPage_CurrentPageChanged;
            this.OnCurrentPageChanged();
        }

        private void MainPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // Tabs may be wrapped in a NavigationPage, so the inner page is unwrapped to let the
            // type switch below match it.
            var currentPage = (this.CurrentPage is NavigationPage) ? ((NavigationPage)this.CurrentPage).CurrentPage : this.CurrentPage;

            // Matching uses the runtime type's simple name, so a page whose type name is not
            // listed gets no analytics event and no title change.
            switch (currentPage.GetType().Name)
            {
                case nameof(SearchOnMapPage):
                    Analytics.TrackEvent("Menu.SearchOnMap");
                    // Never remove created search title, for this page we move the view between the pages.
                    CreateTitle(currentPage, false);
                    break;
                case nameof(SettingsMainPage):
                    Analytics.TrackEvent("Menu.SettingsMain");
                    CreateTitle(currentPage, true);
                    break;
                case nameof(MyBookingsPage):
                    Analytics.TrackEvent("Menu.MyBookings");
                    CreateTitle(currentPage, true);
                    break;
            }
        }

        private void CreateTitle(Page page, bool titleOnly)
        {
            if (titleOnly)
            {
                // The title view is set on the page's parent, which is the NavigationPage wrapper
                // for wrapped tabs.
                NavigationPage.SetTitleView(page.Parent, null);
                this.Title = page.Title;
            }
            else
            {
                // Clean TitleView as we update it between the pages.
                NavigationPage.SetTitleView(page.Parent, null);
                // The view is built only once, so the selector keeps one handler subscription
                // however often the tab is revisited.
                if (searchOnMapTitleView == null)
                {
                    searchOnMapTitleView = CreateSearchOnMapTitleView();
                }
                NavigationPage.SetTitleView(page.Parent, searchOnMapTitleView);
            }
        }

        private StackLayout CreateSearchOnMapTitleView()
        {
            var titleViewLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 2, 0, 0)
            };
            var label = new Label
            {
                Text = TalsaliaResources.MainPageTitle,
                FontSize = Device.GetNamedSize(NamedSize.Medium, this),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            var parkingTypeSelector = new SegmentedControl
            {
                TintColor = Color.White,
                SelectedTextColor = (Color)Application.Current.Resources["TalsaliaPurpleColor"],
                DisabledColor = Color.White,
                FontSize = (float)Device.GetNamedSize(NamedSize.Small, this),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End
            };

            // IsEnabled follows vm.IsBusy through NegationConverter, which blocks segment changes
            // while the view model is busy.
            parkingTypeSelector.SetBinding(IsEnabledProperty, new Binding
            {
                Source = vm,
                Path = nameof(vm.IsBusy),
                Converter = new NegationConverter()
            });

            // The starting segment comes from Settings. Index 0 is the lot option and index 1 is
            // the street option, following the order of the Add calls below. It is set before
            // ValueChanged is subscribed, so the initial selection does not reach the handler.
            parkingTypeSelector.SelectedSegment = Settings.IsStreetParking ? 1 : 0;

            var lotParkingOption = new SegmentedControlOption { Text = TalsaliaResources.LotParkingCommandText };
            parkingTypeSelector.Children.Add(lotParkingOption);
            var streetParkingOption = new SegmentedControlOption { Text = TalsaliaResources.StreetParkingCommandText };
            parkingTypeSelector.Children.Add(streetParkingOption);
            parkingTypeSelector.ValueChanged += Handle_ValueChangedAsync;

            titleViewLayout.Children.Add(label);
            titleViewLayout.Children.Add(parkingTypeSelector);
            return titleViewLayout;
        }

        /// <summary>
        /// Acts only when the new segment disagrees with Settings.IsStreetParking. For example,
        /// NewValue 1 while IsStreetParking is false runs SwitchToStreetParkingCommand, if
        /// CanExecute allows it. NewValue 1 while it is already true does nothing. Values other
        /// than 0 and 1 are ignored.
        /// </summary>
        private void Handle_ValueChangedAsync(object o, Talsalia.View.Controls.ValueChangedEventArgs e)
        {
            if (!vm.IsBusy)
            {
                switch (e.NewValue)
                {
                    case 0:
                        if (Settings.IsStreetParking)
                        {
                            if (vm.SwitchToParkingLotParkingCommand.CanExecute(null))
                            {
                                vm.SwitchToParkingLotParkingCommand.Execute(null);
                            }
                        }
                        break;
                    case 1:
                        if (!Settings.IsStreetParking)
                        {
                            if (vm.SwitchToStreetParkingCommand.CanExecute(null))
                            {
                                vm.SwitchToStreetParkingCommand.Execute(null);
                            }
                        }
                        break;
                }
            }
        }
    }
}
