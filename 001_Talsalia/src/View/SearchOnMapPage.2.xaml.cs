/*
 * Connects a search bar, a result list and a custom map on this page to the shared search view
 * model. The constructor hooks the search button. Initialize builds the templates for list items
 * and map pins, choosing them by whether the page manages its own panels, and then adds focus
 * handlers that slide the list. The initial search runs from the input parameter on a background
 * task and goes through Search_Handle, which queries ParkerZone, appends new results on the main
 * thread and animates the list in or out. Status grids are shown or hidden as the view model's
 * pinned panel list changes.
 */
using GalaSoft.MvvmLight.Helpers;
using Talsalia.Architecture;
using Talsalia.View;
using Talsalia.View.Controls;
using Talsalia.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TK.CustomMap;
using TK.CustomMap.Models;
using Xamarin.Forms;
using RegionMapSpan = Xamarin.Forms.Maps.MapSpan;
using Position = Xamarin.Forms.Maps.Position;
using Talsalia.Service;
using SearchResult = Talsalia.Model.SearchResult;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Xamarin.Forms.Maps;
using Plugin.Permissions.Abstractions;
using Talsalia.Resource;
using Talsalia.Exception;
using Talsalia.HelperClass;

namespace Talsalia.View
{
    public partial class SearchOnMapPage : BindableContentPage
    {
        public SearchOnMapPage() : base(MasterDetailPageNavigation.NavigationButtonPreference.Logo, false)
        {
            InitializeComponent();
            // Searches start only when the button is pressed; the handler waits briefly and drops
            // the press if the text changed in the meantime.
            Search.SearchButtonPressed += Search_SearchButtonPressed;
        }

        protected override void OnInitializeObservableActions()
        {
            ViewModelInstance.ReadyForNewQuickSearchPing += ViewModelInstance_ReadyForNewQuickSearchPing;
            // With self-managed panels, the page follows the view model's pinned list; otherwise
            // PinnedPasses gets no items at all.
            if (ViewModelStatuses.IsManagingOwnPanels)
                ((SearchOnMapViewModel)ViewModelInstance).PinnedPassPanelListProperty.ValueChanged += PinnedPassPanelListProperty_ValueChanged;
            else
                PinnedPasses.ItemsSource = null;
        }

        protected override void OnInitializeVisualStateForMainThread()
        {
            // InputParameter cast with `as` yields null when it is not a string, and Search_Handle
            // then returns at once because a null length counts as 0.
            Task.Run(() => RunInitialSearchFromParameter(InputParameter as string, false));
        }

        /// <summary>
        /// Cleared after the first search that returns results, so ClearAddressSubmitKey runs at
        /// most once per page instance.
        /// </summary>
        bool IsInitialSearch = true;

        protected override void Initialize()
        {
            // The null check keeps a repeated Initialize from rebuilding the template.
            if (SearchResultList.ItemsSource == null)
            {
                SearchResultList.ItemsSource = SearchResults;
                SearchResultList.ItemTemplate = new DataTemplate(() =>
                {
                    Label label = new Label();

                    Frame frame = new Frame();
                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    // Taps go through the Locator to the view model's ZoneSelectedCommand, and the
                    // tapped item itself is bound as the parameter.
                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SearchOnMapVM.ZoneSelectedCommand", source: SharedResources.Locator));
                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                    frame.GestureRecognizers.Add(tapGestureRecognizer);
                    frame.Padding = 3;
                    frame.VerticalOptions = LayoutOptions.Center;

                    frame.HasShadow = false;

                    label.SetBinding(Label.TextProperty, new Binding("ParkingZoneCode"));
                    label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                    label.FontAttributes = FontAttributes.Bold;
                    label.TextColor = (Color)SharedResources.GetResourceInstanceByNameKey(SharedResources.TalsaliaBlueColorKey);
                    // Lets taps pass through the label to the frame's gesture recognizer.
                    label.InputTransparent = true;
                    label.LineBreakMode = LineBreakMode.NoWrap;

                    frame.Content = label;
                    return new ViewCell { View = frame };
                });
            }

            if (ViewModelStatuses.IsManagingOwnPanels)
            {
                MainMap.ItemTemplate = new DataTemplate(() =>
                {
                    ClusteredPin result = new ClusteredPin();
                    result.SetBinding(ClickableClusteredPin.IconSourceProperty, nameof(ClickableClusteredPin.IconSource));
                    result.SetBinding(ClickableClusteredPin.TitleProperty, "ParkingZoneCode");
                    return result;
                });
                MainMap.SetBinding(TKCustomMap.CustomPinsProperty, "SearchOnMapVM.VisibleZoneList");
                // In this mode the result list is given its own empty ParkingZone collection in
                // place of SearchResults.
                SearchResultList.ItemsSource = new ObservableCollection<ParkingZone>();
                Search.Text = "Sulje";
                // Replaces every pin in MainMapPinList with one current-location pin; the argument
                // must be a Position, or the cast throws.
                MyLocationChangedCommand = new Command((value) =>
                {
                    ((SearchOnMapViewModel)ViewModelInstance).MainMapPinList.Clear();
                    ((SearchOnMapViewModel)ViewModelInstance).MainMapPinList.Add(new Pin
                    {
                        Label = Strings.CurrentLocationLabel,
                        Image = "CurrentLocationIcon",
                        Position = (Position)value,
                        Color = (Color)SharedResources.GetResourceInstanceByNameKey(SharedResources.TalsaliaBlueColorKey)
                    });
                });
            }
            else
            {
                MainMap.ItemTemplate = new DataTemplate(() =>
                {
                    ClusteredPin result = new ClusteredPin();
                    result.SetBinding(ClickableClusteredPin.IconSourceProperty, nameof(ClickableClusteredPin.IconSource));
                    MainMap.SetBinding(TKCustomMap.CustomPinsProperty, "SearchOnMapVM.VisibleZoneList");
                    // In this mode a pin reports selection through ClickCommand rather than
                    // through a binding.
                    result.ClickCommand = SharedResources.Locator.SearchOnMapVM.ZoneSelectedCommand;
                    return result;
                });
            }

            base.Initialize();
            // Runs after base.Initialize, so the focus handlers are attached once base setup is
            // done.
            HookUpEvents();
        }

        public TalsaliaCommand PriceDetailPopupPopUpCommand { get; set; }

        private void PinnedPassPanelListProperty_ValueChanged(object oldValue, object newValue)
        {
            // Assumes newValue is an ObservablePassPanelList; an empty list is shown as no items.
            if (((ObservablePassPanelList)newValue).Count > 0)
                PinnedPasses.ItemsSource = (ObservablePassPanelList)newValue;
            else
                PinnedPasses.ItemsSource = null;
            // Each grid is visible when at least one panel of its type is present; the reservation
            // grid covers both reservation and season parking panels.
            CurrentReservationGrid.IsVisible = ((ObservablePassPanelList)newValue).Any(x => x is ReservationPanel || x is SeasonParkingPanel);
            CurrentStreetParkingGrid.IsVisible = ((ObservablePassPanelList)newValue).Any(x => x is StreetParkingPanel);
            CurrentChargingProcessGrid.IsVisible = ((ObservablePassPanelList)newValue).Any(x => x is ChargingPanel);
            GoToRegistrationGrid.IsVisible = ((ObservablePassPanelList)newValue).Any(x => x is RegistrationPromptPanel);
            CompleteRegistrationGrid.IsVisible = ((ObservablePassPanelList)newValue).Any(x => x is CompleteRegistrationPromptPanel);
            NegativeBalanceWarningGrid.IsVisible = ((ObservablePassPanelList)newValue).Any(x => x is NegativeBalanceInformationPanel);
            ExpiredBankCardWarningGrid.IsVisible = ((ObservablePassPanelList)newValue).Any(x => x is ExpiredBankCardInformationPanel);
        }

        public DataTemplate ParkerZonePinTemplate { get; set; }
        private TalsaliaCommand _openFavoriteZoneCommand = null;

        public TalsaliaCommand OpenFavoriteZoneCommand
        {
            get
            {
                // Created on first access and cached after that.
                if (_openFavoriteZoneCommand == null)
                    _openFavoriteZoneCommand = new TalsaliaCommand((x) =>
                    {
                        OpenFavoriteZone((Pin)x);
                    });
                return _openFavoriteZoneCommand;
            }
        }

        private void OpenFavoriteZone(object parameter)
        {
            // Clears the preprocessing and loading flags before fetching the zone.
            IsPreProcessing = false;
            ViewModelInstance.IsLoading = false;
            var pin = (Pin)parameter;

            // Maps the pin image to an id: ReservationIcon gives 1, DriveIcon 2,
            // CurrentLocationIcon 4, and any other image 3.
            int iconResourceId = pin.Image == "ReservationIcon" ? 1 : (pin.Image == "DriveIcon" ? 2 : (pin.Image == "CurrentLocationIcon" ? 4 : 3));
            // The continuation runs off the main thread; reading result.Result throws if the fetch
            // faulted, and only the selection is marshalled back to the UI.
            Service.ParkingZone.GetParkingZoneInformationAsync(pin.Position.Latitude, pin.Position.Longitude, pin.Label, iconResourceId).ContinueWith(result =>
            {
                SharedResources.AddZoneToVisibleList(result.Result);
                Device.BeginInvokeOnMainThread(() => ZoneSelectedFromMap(result.Result));
            });
        }

        public Command MyLocationChangedCommand { get; set; }
        #region SearchFromInputParameter
        /// <summary>
        /// Being async void, any exception that escapes cannot be awaited by callers, so everything
        /// is wrapped and reported through Error.
        /// </summary>
        public async void RunInitialSearchFromParameter(string parameter, bool ShouldClosePopup)
        {
            try
            {
                // On the quick search page, after searching it either starts GPS listening or
                // drops a pin at the last known location.
                if (ViewModelStatuses.IsQuickSearchPage)
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        Search_Handle(parameter, ShouldClosePopup);
                        if (ViewModel.TalsaliaConfigViewModel.GetInstance().ShouldTrackLocation)
                            ViewModel.TalsaliaConfigViewModel.GetInstance().RequestGpsListeningAsync();
                        else
                        {
                            var position = await ViewModel.TalsaliaConfigViewModel.GetInstance().GetLastLocationAsync();
                            MyLocationChangedCommand.Execute(new Position(position.Latitude, position.Longitude));
                        }
                    });
                }
                else
                    await Device.InvokeOnMainThreadAsync(() => Search_Handle(parameter, ShouldClosePopup));
            }
            catch (System.Exception ex)
            {
                this.Error(ex);
            }
        }
        #endregion
        #region ViewModelPropertyChangedHandling
        private bool IsPreProcessing = false;

        private void ViewModelInstance_ReadyForNewQuickSearchPing(object sender)
        {
            // The flag is set on a background task, and only on the quick search page.
            Task.Run(() =>
            {
                if (ViewModelStatuses.IsQuickSearchPage)
                    IsPreProcessing = true;
            });
        }
        #endregion

        EventHandler SearchFocusedHandler;
        EventHandler ParkingZoneCodeFocusedHandler;

        private void HookUpEvents()
        {
            // Slides the list to half the page height minus three control heights; with Height 800
            // and Search.Height 40 it lands at 800/2 - 120 = 280.
            SearchFocusedHandler = (o, a) => SearchResultList.TranslateTo(0, (Height / 2) - (Search.Height * 3));
            ParkingZoneCodeFocusedHandler = (o, a) => SearchResultList.TranslateTo(0, (Height / 2) - (ParkingZoneCode.Height * 3));
            Search.Focused += SearchFocusedHandler;
            ParkingZoneCode.Focused += ParkingZoneCodeFocusedHandler;
        }

        private async void Search_SearchButtonPressed(object sender, EventArgs e)
        {
            var searchBar = (SearchBar)sender;
            // Debounce: captures the text, waits 500 ms and reports whether the text changed
            // meanwhile.
            bool textChanged = await Task.Run(async () =>
            {
                string txt = searchBar.Text;
                await Task.Delay(500);
                return txt != searchBar.Text;
            });
            if (!textChanged)
                Search_Handle(searchBar.Text, false);
        }

        private async void Search_Handle(string arg, bool ShouldClosePopup)
        {
            // Null input and input shorter than three characters are ignored.
            if ((arg?.Length ?? 0) < 3)
                return;
            // Computed before the clear below, which would otherwise reset the count to zero.
            bool viewIsOpen = IsSearchResultListOpen || PinnedPassPanelList.Count > 0;
            PinnedPassPanelList.Clear();
            if (viewIsOpen)
                HideSearchList();
            // The keyboard is closed only when the page does not manage its own panels.
            if (!ViewModelStatuses.IsManagingOwnPanels)
                CloseKeyboard();
            // SearchAsync reports success as a bool; the results themselves are read from
            // SearchedInstance.SearchedList.
            var res = await ParkerZone.SearchAsync(arg);
            if (res)
            {
                // Deferred query, evaluated in ToList on the main thread; items already in
                // SearchResults are skipped, so repeated searches only append new ones.
                var list = from r in ParkerZone.SearchedInstance.SearchedList
                           where !(SearchResults.Contains(r))
                           select r;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Treated as a first result when the list is empty or not fully faded in.
                    bool firstResult = SearchResults.Count == 0 || SearchResultList.Opacity != 1;

                    if (ShouldClosePopup)
                        CloseTemporaryPopUpCommand.Execute(null);

                    foreach (var item in list.ToList())
                        SearchResults.Add(item);

                    // Three cases: results appearing for the first time animate in, further
                    // results just show the list, and no results hide it.
                    if (firstResult && SearchResults.Count > 0)
                    {
                        SearchResultList.TranslationY = (Height / 2) - (Search.Height * 3);
                        SearchResultList.Opacity = 0;
                        SearchResultList.IsVisible = true;

                        if (ViewModelStatuses.IsManagingOwnPanels)
                            ((SearchOnMapViewModel)ViewModelInstance).MapPopupIsOpen = true;
                        else
                        {
                            // WhenAny returns after the first animation ends, so the loop polls
                            // until the fade reaches full opacity before zooming.
                            await Task.WhenAny(SearchResultList.FadeTo(1), SearchResultList.TranslateTo(0, 0));
                            while (SearchResultList.Opacity != 1)
                                await Task.Delay(100);
                            SearchResultList.Opacity = 1;
                            ZoomToVisible();
                        }
                    }
                    else if (SearchResults.Count > 0)
                    {
                        SearchResultList.Opacity = 1;
                        SearchResultList.IsVisible = true;
                        if (ViewModelStatuses.IsManagingOwnPanels)
                            ((SearchOnMapViewModel)ViewModelInstance).MapPopupIsOpen = true;
                    }
                    else if (SearchResults.Count == 0)
                    {
                        // Resets the offset and opacity so the next first result animates in from
                        // the same place.
                        SearchResultList.TranslationY = (Height / 2) - (Search.Height * 3);
                        SearchResultList.Opacity = 0;
                        SearchResultList.IsVisible = false;

                        if (ViewModelStatuses.IsManagingOwnPanels)
                            ((SearchOnMapViewModel)ViewModelInstance).MapPopupIsOpen = false;
                    }

                    if (IsInitialSearch)
                    {
                        TalsaliaConfigViewModel.GetInstance().Config.ClearAddressSubmitKey();
                        IsInitialSearch = false;
                    }
                });
            }
        }

        private void ZoomToVisible(bool zoomOut = false)
        {
            // Radius is 32768 divided by the squared factor in integer math: 16 gives 32768/256 =
            // 128 m, and 11 gives 32768/121 = 270 m, truncated from 270.8.
            int zoomFactor = zoomOut ? 11 : 16;

            // Centred on the view model's CurrentCoordinates rather than on any search result.
            MainMap.MoveToRegion(RegionMapSpan.FromCenterAndRadius(new Position(
                ((SearchOnMapViewModel)ViewModelInstance).CurrentCoordinates.Latitude,
                ((SearchOnMapViewModel)ViewModelInstance).CurrentCoordinates.Longitude), Distance.FromMeters((32768 / (zoomFactor * zoomFactor)))));
        }
    }
}
