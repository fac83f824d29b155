/*
 * Drives the map screen of a parking app. It looks up parking lots or on-street parking zones
 * around a search center, turns them into map pins or colored polygons, runs a combined address
 * search, and routes taps to the detail pages for lots, zones, reservations, charging, passes and
 * payment. The "InitMap" and "RefreshCurrentProcesses" message handlers and Activate all take one
 * static semaphore, so map initialization and activity refreshes run one at a time. Most actions
 * follow one pattern: return if IsBusy, set IsBusy and a progress message, call a service with
 * Settings.SessionTicket, reset and fill the target view model from SimpleIoc, push a page by key,
 * and clear busy state in finally. SearchCenter decides what is fetched and MapCenter where the
 * map looks, while IsStreetParkingMode, read from Settings, decides whether lots or zones are
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using TK.CustomMap;
using TK.CustomMap.Overlays;
using TK.CustomMap.Utilities;
using Position = Xamarin.Forms.Maps.Position;
using MapSpan = TK.CustomMap.MapSpan;
using Distance = TK.CustomMap.Distance;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    /// <summary>
    /// View model bound to the map page. Through INavigable, Activate refreshes the banners each
    /// time the page appears and Deactivate stops the activity timers when it goes away.
    /// </summary>
    public class SearchOnMapViewModel: ViewModelBase, INavigable
    {
        /// <summary>
        /// Radius in meters sent to both lot searches. ResetZoom also divides it by 1000 for the
        /// no-open-lot toast, so 50000 is shown as 50.
        /// </summary>
        public static int DEFAULT_SEARCH_RADIUS_METERS = 50000;      // 50 km
        /// <summary>
        /// Smallest zoom radius in lot mode. ResetZoom uses it as the fallback zoom and as the
        /// floor for the nearest-lot zoom.
        /// </summary>
        public static int DEFAULT_ZOOM_RADIUS_METERS = 200;        //  0.2 km
        /// <summary>
        /// Fixed zoom radius in street parking mode, where no nearest-lot computation is done.
        /// </summary>
        public static int STREET_PARKING_DEFAULT_ZOOM_RADIUS_METERS = 500;     // 0.5 km
        /// <summary>
        /// SearchAction compares the trimmed term's length with this value. For example, "ab " is
        /// two characters after trimming and starts no search.
        /// </summary>
        public static int SEARCH_TERM_MIN_LENGTH = 3;
        /// <summary>
        /// Passed to the geolocator as its desired accuracy before each fix in LocateUser.
        /// </summary>
        public static int DESIRED_ACCURACY_METERS = 100;   // desired accuracy 100 meters
        /// <summary>
        /// Timeout for a single GetPositionAsync call in LocateUser.
        /// </summary>
        public static int GEOLOCATION_TIMEOUT_SECONDS = 30; // GPS timeout 30 seconds
        /// <summary>
        /// Lower bound for the zone edge tolerance. LocateUser raises a smaller GPS accuracy to
        /// this value, and DisplayParkingZoneSelectorPanel raises a zero tolerance to it. As a
        /// result, zones whose edge lies within 45 m of the search center always count as nearby.
        /// </summary>
        public static double MINIMUM_STREET_PARKING_ZONE_TOLERANCE_METERS = 45;
        /// <summary>
        /// Static, so every instance shares it. With a count of one it serializes the InitMap
        /// handler, the RefreshCurrentProcesses handler and Activate, so their service calls never
        /// interleave.
        /// </summary>
        private static SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Services arrive through the constructor and are used only by the action and fetch
        /// methods below.
        /// </summary>
        private readonly INavigationService _navigationService;
        private readonly IDialogService _dialogService;
        private readonly IParkingService _parkingService;
        private readonly IGeocodingService _geocodingService;
        private readonly IPlacesService _placesService;
        private readonly ILocalize _localizeService;
        private readonly IOpenEndedParkingService _openEndedParkingService;
        private readonly IPassService _passService;
        private readonly IProfileService _profileService;
        private readonly IChargerService _chargerService;
        private readonly IToastService _toastService;
        private readonly IStreetParkingService _streetParkingService;
        private readonly ICompanyService _companyService;

        private string _destination;
        private bool _isBusy;
        private bool _isProgressBarVisible;
        /// <summary>
        /// True while LocateUser runs. Its setter re-queries LocateMeCommand, so the locate button
        /// is disabled during a fix.
        /// </summary>
        private bool _locationDetectionInProgress;
        private ObservableCollection<TKCustomMapPin> _customPins;
        private ObservableCollection<TKPolygon> _customPolygons;
        /// <summary>
        /// Where the map is centered. Search sorting and biasing use this value, while fetching
        /// uses _searchCenter.
        /// </summary>
        private TK.CustomMap.Position _mapCenter;
        /// <summary>
        /// The point whose lots or zones are fetched. It is set by locating the user or by picking
        /// a search result, and InitMap can reuse it instead of locating again.
        /// </summary>
        private TK.CustomMap.Position _searchCenter;
        /// <summary>
        /// Edge distance in meters used to find neighboring zones. LocateUser sets it from GPS
        /// accuracy. It is set to zero when the center comes from a picked search item or a reused
        /// search position.
        /// </summary>
        private double _streetParkingZoneTolerance;
        private MapSpan _mapRegion;
        private TKCustomMapPin _selectedPin;
        private TKPolygon _selectedPolygon;
        private bool _isShowingUser;
        /// <summary>
        /// Start and duration used by fixed-duration searches. IsOpenEndedParking on it switches
        /// all lot and position searches to the open-ended service.
        /// </summary>
        private ParkingTimeFrame _timeFrame;
        /// <summary>
        /// Service codes sent with every lot and position search. The charger filter adds or
        /// removes one code in this list in place.
        /// </summary>
        private List<int> _requiredServices;
        private bool _isSearchModeEnabled;

        private string _electricChargerFilterImage;
        private string _onStreetImage;
        private string _offStreetImage;

        /// <summary>
        /// Each of the three active-activity models carries its own timer. They are replaced as a
        /// whole by UpdateCurrentActivities and stopped in Deactivate and Cleanup.
        /// </summary>
        private ActiveReservationModel _activeReservation;
        private ActiveChargingModel _activeChargingProcess;
        private ActiveStreetParkingModel _activeStreetParking;
        /// <summary>
        /// Grouped search results, with at most one group per SearchItemTypeEnum value. DoSearch
        /// fills it.
        /// </summary>
        private ObservableCollection<GroupedSearchItem> _searchResults;
        private ObservableCollection<PassRowModel> _pinnedPasses;
        private bool _hasPinnedPass;
        private bool _isSneekPeekMode;
        private bool _isIncompleteRegistration;
        private string _incompleteRegistartionHint;
        private bool _isNegativeBalance;
        private bool _isDefaultBankCardExpired;
        private string _inProgressMessage;

        /// <summary>
        /// Last lot search result. ResetZoom reads it to pick the nearest open lot.
        /// </summary>
        private List<AvailableParkingLotDto> _parkingLots;
        /// <summary>
        /// Last zone search result. DisplayParkingZones turns it into polygons.
        /// </summary>
        private List<AvailableParkingZoneDto> _parkingZones;
        /// <summary>
        /// The normal and selected polygon styles are read once in the constructor and applied by
        /// ColorZones.
        /// </summary>
        private readonly Color _zoneColor;
        private readonly Color _zoneStrokeColor;
        private readonly float _zoneStrokeWidth;
        private readonly Color _selectedZoneColor;
        private readonly Color _selectedZoneStrokeColor;
        private readonly float _selectedZoneStrokeWidth;
        /// <summary>
        /// The zone code the start button acts on. StartStreetParkingCommand is enabled only when
        /// this code has exactly four characters.
        /// </summary>
        private string _selectedZoneCode;
        /// <summary>
        /// Zones the user can choose from when the search center is near a boundary. The list is
        /// sorted by zone code.
        /// </summary>
        private ObservableCollection<ParkingZonePolygon> _nearbyParkingZones;
        private bool _isCompanyReservationEnabled;

        public ICommand ChangeStartCommand { get; private set; }
        public ICommand ChangeEndCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand SearchItemSelectCommand { get; private set; }
        public ICommand LocateMeCommand { get; private set; }
        public ICommand ElectricChargerFilterChangeCommand { get; private set; }
        public ICommand CurrentReservationSelectCommand { get; private set; }
        public ICommand CurrentChargingSelectCommand { get; private set; }
        public ICommand CurrentStreetParkingSelectCommand { get; private set; }
        public ICommand PassOpenGateCommand { get; private set; }
        public ICommand GoToRegistrationCommand { get; private set; }
        public ICommand CompleteRegistrationCommand { get; private set; }
        public ICommand PayOutDebtCommand { get; private set; }
        public ICommand SwitchToStreetParkingCommand { get; private set; }
        public ICommand SwitchToParkingLotParkingCommand { get; private set; }
        public ICommand ValidateBankCardCommand { get; private set; }
        public ICommand StartStreetParkingCommand { get; private set; }
        public ICommand SelectNearbyZoneCommand { get; private set; }
        public ICommand StartCompanyReservationCommand { get; private set; }

        public Command<TKCustomMapPin> PinSelectedCommand { get; private set; }
        public Command<TKPolygon> ZoneSelectedCommand { get; private set; }

        /// <summary>
        /// Source of the search that is currently running. A new search cancels it, and only the
        /// search that still owns it clears IsBusy.
        /// </summary>
        CancellationTokenSource _cts = null;

        public SearchOnMapViewModel(INavigationService navigationService, IDialogService dialogService, IParkingService parkingService,
                                    IPlacesService placesService, IGeocodingService geocodingService, ILocalize localizeService, IOpenEndedParkingService openEndedParkingService,
                                    IPassService passService, IProfileService profileService, IChargerService chargerService, IToastService toastService, 
                                    IStreetParkingService streetParkingService, ICompanyService companyService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            _parkingService = parkingService;
            _placesService = placesService;
            _geocodingService = geocodingService;
            _localizeService = localizeService;
            _openEndedParkingService = openEndedParkingService;
            _passService = passService;
            _profileService = profileService;
            _chargerService = chargerService;
            _toastService = toastService;
            _streetParkingService = streetParkingService;
            _companyService = companyService;

            // These two commands use Xamarin.Forms Command<T> rather than RelayCommand and have no
            // CanExecute, so the handlers do their own busy checks.
            PinSelectedCommand = new Command<TKCustomMapPin>(PinSelectedAction);
            ZoneSelectedCommand = new Command<TKPolygon>(ZoneSelectedAction);

            // The start and end buttons both open the same search parameters page.
            ChangeStartCommand = new RelayCommand(ChangeSearchParamsAction);
            ChangeEndCommand = new RelayCommand(ChangeSearchParamsAction);
            SearchCommand = new RelayCommand<string>(SearchAction);
            SearchItemSelectCommand = new RelayCommand<SearchItem>(SearchItemSelectAction);
            // Disabled while a location fix is running. LocationDetectionInProgress re-raises
            // CanExecuteChanged when it flips.
            LocateMeCommand = new RelayCommand(LocateMeAction, () => !LocationDetectionInProgress);
            ElectricChargerFilterChangeCommand = new RelayCommand(ElectricChargerFilterChangeAction);
            CurrentReservationSelectCommand = new RelayCommand<ActiveReservationModel>(CurrentReservationSelectAction);
            CurrentChargingSelectCommand = new RelayCommand<ActiveChargingModel>(CurrentChargingSelectAction);
            CurrentStreetParkingSelectCommand = new RelayCommand<ActiveStreetParkingModel>(CurrentStreetParkingSelectAction);
            PassOpenGateCommand = new RelayCommand<PassRowModel>(PassOpenGateAction);
            GoToRegistrationCommand = new RelayCommand(GoToRegistrationAction);
            CompleteRegistrationCommand = new RelayCommand(CompleteRegistrationAction);
            PayOutDebtCommand = new RelayCommand(PayOutDebtAction);
            // The two mode switches are also disabled while busy, and the handlers repeat the
            // IsBusy check.
            SwitchToStreetParkingCommand = new RelayCommand(SwitchToStreetParkingAction, () => !IsBusy);
            SwitchToParkingLotParkingCommand = new RelayCommand(SwitchToParkingLotParkingAction, () => !IsBusy);
            // Needs a non-busy state and a four-character zone code. Both the IsBusy setter and
            // the SelectedZoneCode setter re-raise this command's CanExecuteChanged.
            StartStreetParkingCommand = new RelayCommand(StartStreetParkingAction, () => !IsBusy && !string.IsNullOrWhiteSpace(SelectedZoneCode) && SelectedZoneCode.Length == 4);
            ValidateBankCardCommand = new RelayCommand(ValidateBankCardAction);
            StartCompanyReservationCommand = new RelayCommand(StartCompanyReservationAction, () => !IsBusy);

            // Collections are created before any handler can run, so the handlers never meet a
            // null list until Cleanup nulls them.
            _requiredServices = new List<int>();

            _customPins = new ObservableCollection<TKCustomMapPin>();
            _customPolygons = new ObservableCollection<TKPolygon>();
            _searchResults = new ObservableCollection<GroupedSearchItem>();
            _pinnedPasses = new ObservableCollection<PassRowModel>();
            _timeFrame = new ParkingTimeFrame();

            _parkingLots = new List<AvailableParkingLotDto>();
            _parkingZones = new List<AvailableParkingZoneDto>();
            _nearbyParkingZones = new ObservableCollection<ParkingZonePolygon>();

            // Starts with the filter-off icon, which matches the empty RequiredServices list.
            ElectricChargerFilterImage = "charge_icon.png";
            // Sets the two header images from the current IsStreetParkingMode.
            UpdateHeaderIcons();

            // parking zone overlay appearance settings
            _zoneColor = (Color)Application.Current.Resources["TalsaliaParkingZoneColor"];
            // The colors come from application resources, and these casts expect Color entries
            // under these keys.
            _zoneStrokeColor = (Color)Application.Current.Resources["TalsaliaParkingZoneStrokeColor"];
            _selectedZoneColor = (Color)Application.Current.Resources["TalsaliaParkingZoneSelectedColor"];
            _selectedZoneStrokeColor = (Color)Application.Current.Resources["TalsaliaParkingZoneSelectedStrokeColor"];
            // Stroke widths are chosen per platform. On a platform other than iOS or Android, both
            // widths stay at their default of 0.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    _zoneStrokeWidth = 1.5f;
                    _selectedZoneStrokeWidth = 2f;
                    break;
                case Device.Android:
                    _zoneStrokeWidth = 4f;
                    _selectedZoneStrokeWidth = 4.5f;
                    break;
            }

            // Cleared here and set later from the registration status by
            // UpdateCompleteRegistration.
            IsNegativeBalance = false;
            IsDefaultBankCardExpired = false;
            // Without a session ticket the page runs in sneak-peek mode. Activate recomputes this
            // each time the page is shown.
            IsSneakPeekMode = string.IsNullOrWhiteSpace(Settings.SessionTicket);

            // The flags on the message choose which steps run, and the steps always run in this
            // order: locate, redraw pins or zones, zoom, refresh activities. A step that throws
            // skips the steps after it, but the finished message is still sent.
            MessagingCenter.Subscribe<InitMapMessage>(this, "InitMap", async (m) =>
            {
                try
                {
                    // We can not run multiple init map invocations concurrently.
                    await _semaphoreSlim.WaitAsync();

                    if (m.LocalizeUser)
                    {
                        Position? position;
                        // With UseSearchPositionIfAvailable and a known SearchCenter, the earlier
                        // search point is kept and the tolerance is zeroed, so the zone panel
                        // falls back to the 45 m minimum. Otherwise the device is located.
                        if (m.UseSearchPositionIfAvailable && SearchCenter != null)
                        {
                            position = new Position(SearchCenter.Latitude, SearchCenter.Longitude);
                            StreetParkingZoneTolerance = 0;
                        }
                        else
                        {
                            position = await LocateUser();

                            // The custom search pin is removed even when locating fails and
                            // position stays null.
                            RemoveCustomSearchCenterPin();
                        }

                        // A failed fix leaves both centers as they were, so the steps that follow
                        // work with the previous center.
                        if (position != null)
                        {
                            MapCenter = new TK.CustomMap.Position(position.Value.Latitude, position.Value.Longitude);
                            SearchCenter = new TK.CustomMap.Position(position.Value.Latitude, position.Value.Longitude);
                        }
                    }

                    if (m.RefreshPinsOrZones)
                    {
                        // Only one layer is shown at a time: the other mode's layer is removed
                        // first, then the current mode's data is fetched around SearchCenter.
                        if (IsStreetParkingMode)
                        {
                            RemoveParkingLotPins();
                            await DisplayParkingZonesForSearchCenter();
                        }
                        else
                        {
                            RemoveParkingZonePolygons();
                            await DisplayParkingLotsForSearchCenter();
                        }
                    }

                    if (m.ResetZoom)
                    {
                        // Zooms around SearchCenter. In lot mode this uses the lots just fetched
                        // above.
                        ResetZoom();
                    }

                    // Each of these three returns early when IsBusy is set or there is no session
                    // ticket. They can still run here because the fetch calls above clear IsBusy
                    // in their finally blocks.
                    if (m.RefreshActivities)
                    {
                        await UpdateCurrentActivities();
                        await UpdatePinnedPasses();
                        await UpdateCompleteRegistration();
                    }
                }
                catch (Exception e)
                {
                    // Errors are only reported to the crash tracker; the user sees no dialog here.
                    Crashes.TrackError(e);
                }
                finally
                {
                    // Released before the delay, so a handler waiting on the semaphore is not held
                    // up by the 250 ms pause before the finished message.
                    _semaphoreSlim.Release();

                    await Task.Delay(250);

                    // Sent after every run, including failed ones, because it sits in finally.
                    MessagingCenter.Send(new InitMapFinishedMessage(), "InitMapFinished");
                }
            });

            // Shares the semaphore with InitMap, so an activity refresh waits until a running map
            // init has finished.
            MessagingCenter.Subscribe<RefreshCurrentProcessesMessage>(this, "RefreshCurrentProcesses", async (m) =>
            {
                try
                {
                    await _semaphoreSlim.WaitAsync();

                    await UpdateCurrentActivities();
                }
                finally
                {
                    _semaphoreSlim.Release();
                }
            });
        }

        #region Properties

        public string Destination
        {
            get { return _destination; }
            set
            {
                // Set returns true only when the value changes. Clearing the destination to null
                // leaves search mode.
                if (Set(() => Destination, ref _destination, value))
                {
                    if (Destination == null)
                    {
                        IsSearchModeEnabled = false;
                    }
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            private set
            {
                // The four commands whose CanExecute tests IsBusy are asked to re-query it each
                // time busy state flips.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    SwitchToStreetParkingCommand.RaiseCanExecuteChangedOnCommand();
                    SwitchToParkingLotParkingCommand.RaiseCanExecuteChangedOnCommand();
                    StartStreetParkingCommand.RaiseCanExecuteChangedOnCommand();
                    StartCompanyReservationCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public bool IsProgressBarVisible
        {
            get { return _isProgressBarVisible; }
            private set { Set(() => IsProgressBarVisible, ref _isProgressBarVisible, value); }
        }

        public bool LocationDetectionInProgress
        {
            get
            {
                return _locationDetectionInProgress;
            }
            private set
            {
                // Only a real change re-queries LocateMeCommand.
                if (Set(() => LocationDetectionInProgress, ref _locationDetectionInProgress, value))
                {
                    LocateMeCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public ObservableCollection<TKCustomMapPin> CustomPins
        {
            get { return _customPins; }
            set
            {
                Set(() => CustomPins, ref _customPins, value);
            }
        }

        public ObservableCollection<TKPolygon> CustomPolygons
        {
            get
            {
                return _customPolygons;
            }
            set
            {
                Set(() => CustomPolygons, ref _customPolygons, value);
            }
        }

        public ParkingTimeFrame TimeFrame
        {
            get { return _timeFrame; }
            set
            {
                Set(() => TimeFrame, ref _timeFrame, value);
            }
        }

        public TK.CustomMap.Position MapCenter
        {
            get { return _mapCenter; }
            set
            {
                if (Set(() => MapCenter, ref _mapCenter, value))
                {
                }
            }
        }

        public TK.CustomMap.Position SearchCenter
        {
            get { return _searchCenter; }
            set { Set(() => SearchCenter, ref _searchCenter, value); }
        }

        public double StreetParkingZoneTolerance
        {
            get { return _streetParkingZoneTolerance; }
            set { Set(() => StreetParkingZoneTolerance, ref _streetParkingZoneTolerance, value); }
        }

        public MapSpan MapRegion
        {
            get { return _mapRegion; }
            set
            {
                Set(() => MapRegion, ref _mapRegion, value);
            }
        }

        public TKCustomMapPin SelectedPin
        {
            get { return _selectedPin; }
            set { Set(() => SelectedPin, ref _selectedPin, value); }
        }

        public TKPolygon SelectedPolygon
        {
            get { return _selectedPolygon; }
            set { Set(() => SelectedPolygon, ref _selectedPolygon, value); }
        }

        public bool IsShowingUser
        {
            get { return _isShowingUser; }
            set
            {
                Set(() => IsShowingUser, ref _isShowingUser, value);
            }
        }

        public List<int> RequiredServices
        {
            get { return _requiredServices; }
            set
            {
                Set(() => RequiredServices, ref _requiredServices, value);
            }
        }

        public ObservableCollection<GroupedSearchItem> SearchResults
        {
            get
            {
                return _searchResults;
            }
            set
            {
                Set(() => SearchResults, ref _searchResults, value);
            }
        }

        public bool IsSearchModeEnabled
        {
            get
            {
                return _isSearchModeEnabled;
            }
            set
            {
                if (Set(() => IsSearchModeEnabled, ref _isSearchModeEnabled, value))
                {
                    // The zone selector panel depends on search mode, so its visibility change is
                    // raised here too.
                    RaisePropertyChanged(() => this.IsParkingZoneSelectorPanelVisible);
                }
            }
        }

        public string ElectricChargerFilterImage
        {
            get { return _electricChargerFilterImage; }
            set
            {
                Set(() => ElectricChargerFilterImage, ref _electricChargerFilterImage, value);
            }
        }

        public string OnStreetImage
        {
            get { return _onStreetImage; }
            set
            {
                Set(() => OnStreetImage, ref _onStreetImage, value);
            }
        }

        public string OffStreetImage
        {
            get { return _offStreetImage; }
            set
            {
                Set(() => OffStreetImage, ref _offStreetImage, value);
            }
        }

        /// <summary>
        /// Derived from ActiveReservation and raised by that setter, because it has no setter of
        /// its own.
        /// </summary>
        public bool HasActiveReservation
        {
            get
            {
                return ActiveReservation != null;
            }
        }

        public bool HasActiveChargingProcess
        {
            get
            {
                return ActiveChargingProcess != null;
            }
        }

        public bool HasActiveStreetParking
        {
            get
            {
                return ActiveStreetParking != null;
            }
        }

        public bool HasPinnedPass
        {
            get
            {
                return _hasPinnedPass;
            }
            set
            {
                Set(() => HasPinnedPass, ref _hasPinnedPass, value);
            }
        }

        public ActiveReservationModel ActiveReservation
        {
            get
            {
                return _activeReservation;
            }
            set
            {
                // A replacement model is published along with its derived flag.
                if (Set(() => ActiveReservation, ref _activeReservation, value))
                {
                    RaisePropertyChanged(() => this.HasActiveReservation);
                }
            }
        }

        public ActiveChargingModel ActiveChargingProcess
        {
            get
            {
                return _activeChargingProcess;
            }
            set
            {
                if (Set(() => ActiveChargingProcess, ref _activeChargingProcess, value))
                {
                    RaisePropertyChanged(() => this.HasActiveChargingProcess);
                }
            }
        }

        public ActiveStreetParkingModel ActiveStreetParking
        {
            get
            {
                return _activeStreetParking;
            }
            set
            {
                if (Set(() => ActiveStreetParking, ref _activeStreetParking, value))
                {
                    RaisePropertyChanged(() => this.HasActiveStreetParking);
                }
            }
        }

        public ObservableCollection<PassRowModel> PinnedPasses
        {
            get { return _pinnedPasses; }
            set
            {
                Set(() => PinnedPasses, ref _pinnedPasses, value);
            }
        }

        public bool IsSneakPeekMode
        {
            get { return _isSneekPeekMode; }
            private set { Set(() => IsSneakPeekMode, ref _isSneekPeekMode, value); }
        }

        public bool IsIncompleteRegistration
        {
            get { return _isIncompleteRegistration; }
            private set { Set(() => IsIncompleteRegistration, ref _isIncompleteRegistration, value); }
        }

        public string IncompleteRegistartionHint
        {
            get { return _incompleteRegistartionHint; }
            private set { Set(() => IncompleteRegistartionHint, ref _incompleteRegistartionHint, value); }
        }

        public bool IsNegativeBalance
        {
            get { return _isNegativeBalance; }
            private set { Set(() => IsNegativeBalance, ref _isNegativeBalance, value); }
        }

        public string InProgressMessage
        {
            get { return _inProgressMessage; }
            set { Set(() => InProgressMessage, ref _inProgressMessage, value); }
        }

        /// <summary>
        /// Backed by Settings.IsStreetParking instead of a field. The setter writes only on a
        /// change and raises both panel visibility flags that depend on the mode.
        /// </summary>
        public bool IsStreetParkingMode
        {
            get
            {
                return Settings.IsStreetParking;
            }
            set
            {
                if (Settings.IsStreetParking != value)
                {
                    Settings.IsStreetParking = value;
                    RaisePropertyChanged(() => IsStreetParkingMode);
                    RaisePropertyChanged(() => IsParkingZoneSelectorPanelVisible);
                    RaisePropertyChanged(() => IsCompanyReservationPanelVisible);
                }
            }
        }

        public bool IsDefaultBankCardExpired
        {
            get { return _isDefaultBankCardExpired; }
            private set { Set(() => IsDefaultBankCardExpired, ref _isDefaultBankCardExpired, value); }
        }

        public List<AvailableParkingLotDto> ParkingLots
        {
            get { return _parkingLots; }
            private set { Set(() => ParkingLots, ref _parkingLots, value); }
        }

        public List<AvailableParkingZoneDto> ParkingZones
        {
            get { return _parkingZones; }
            private set { Set(() => ParkingZones, ref _parkingZones, value); }
        }

        /// <summary>
        /// Set by a zone tap, by DisplayParkingZoneSelectorPanel, or cleared to empty on a switch
        /// to street mode.
        /// </summary>
        public string SelectedZoneCode
        {
            get { return _selectedZoneCode; }
            set
            {
                if (Set(() => SelectedZoneCode, ref _selectedZoneCode, value))
                {
                    StartStreetParkingCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public bool IsParkingZoneSelectorPanelVisible
        {
            // The selector panel shows only in street mode, and only while no search list is open.
            get { return IsStreetParkingMode && !IsSearchModeEnabled; }
        }

        public ObservableCollection<ParkingZonePolygon> NearbyParkingZones
        {
            get { return _nearbyParkingZones; }
            private set { Set(() => NearbyParkingZones, ref _nearbyParkingZones, value); }
        }

        /// <summary>
        /// Computed from the collection count. Editing NearbyParkingZones does not raise this name,
        /// so callers raise it by hand after each edit.
        /// </summary>
        public bool HasAnyHearbyParkingZones
        {
            get { return NearbyParkingZones.Count > 0; }
        }

        public bool IsCompanyReservationEnabled
        {
            get
            {
                return _isCompanyReservationEnabled;
            }
            set
            {
                // The company panel depends on this flag as well as on the mode, so its visibility
                // change is raised too.
                if (Set(() => IsCompanyReservationEnabled, ref _isCompanyReservationEnabled, value))
                {
                    RaisePropertyChanged(() => IsCompanyReservationPanelVisible);
                }
            }
        }

        public bool IsCompanyReservationPanelVisible
        {
            // The company panel is for lot mode only and needs the flag from the registration
            // status.
            get { return !IsStreetParkingMode && IsCompanyReservationEnabled; }
        }

        public bool IsGeolocationAccuracyVisible
        {
            // This property is fixed at false and does not depend on geolocation state.
            get
            {
                return false;
            }
        }

        #endregion

        #region Header Toggle Buttons

        /// <summary>
        /// The active image marks the current mode. This is called from the constructor and after
        /// every mode switch.
        /// </summary>
        public void UpdateHeaderIcons()
        {
            if (IsStreetParkingMode)
            {
                OnStreetImage = "on_street_active.png";
                OffStreetImage = "off_street.png";
            }
            else
            {
                OnStreetImage = "on_street.png";
                OffStreetImage = "off_street_active.png";
            }
        }

        #endregion

        #region Action Methods

        // NOTE: need to retain the async void signature here because 
        // we need to block the client until the await has completed,
        // and Task does not block. Put everything in a try/catch to 
        // avoid unhandled exceptions.

        #region Current Activities

        private async void CurrentReservationSelectAction(ActiveReservationModel reservation)
        {
            // The null-conditional call passes a null id to analytics when no reservation is
            // given.
            Analytics.TrackEvent("SearchOnMap.CurrentReservation", new Dictionary<string, string> { { "ReservationId", reservation?.ReservationId.ToString() } });

            // A tap while busy is dropped rather than queued.
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                // The progress text depends on whether the reservation is open-ended.
                if (reservation.IsOpenEnded)
                {
                    ShowProgressBar(TalsaliaResources.InProgressMessageOngoingParking);
                }
                else
                {
                    ShowProgressBar(TalsaliaResources.InProgressMessageReservationDetails);
                }

                // Routing: a PassId means a pass reservation. Otherwise IsOpenEnded picks the
                // open-ended or fixed-duration details service, and the returned details decide
                // between an ongoing page and a booking details page.
                if (reservation.PassId.HasValue)
                {
                    // Pass reservation

                    PassReservationDetailsDto passReservationDetailsDto = await _passService.GetReservationDetails(Settings.SessionTicket, reservation.ReservationId);
                    PassReservationDetailsModel passReservationDetailsModel = new PassReservationDetailsModel(passReservationDetailsDto);

                    // Init runs before the push, so the page opens with its data already set.
                    PassOngoingParkingViewModel viewModel = SimpleIoc.Default.GetInstance<PassOngoingParkingViewModel>();
                    viewModel.Init(passReservationDetailsModel);
                    await _navigationService.PushAsync("PassOngoingParkingPage");
                }
                else
                {
                    // Mobile App

                    if (reservation.IsOpenEnded)
                    {
                        // Open-Ended Reservation

                        OpenEndedReservationDetailsDto reservationDetailsDto = await _openEndedParkingService.GetReservationDetailsAsync(Settings.SessionTicket, reservation.ReservationId);
                        // Null details leave the user on the map without a message.
                        if (reservationDetailsDto != null)
                        {
                            OpenEndedReservationDetailsModel reservationDetailsModel = new OpenEndedReservationDetailsModel(reservationDetailsDto);
                            // A missing End means the open-ended parking is still running. Bikes
                            // get their own ongoing page.
                            if (!reservationDetailsDto.End.HasValue)
                            {
                                if (reservation.CarType == CarType.BIKE)
                                {
                                    // Each target view model is reset, fetched, initialized and
                                    // only then its page is pushed. The same order is used for
                                    // every navigation in this class.
                                    ViewModelLocator.ResetViewModel<OngoingBikeParkingViewModel>();
                                    OngoingBikeParkingViewModel viewModel = SimpleIoc.Default.GetInstance<OngoingBikeParkingViewModel>();
                                    viewModel.Init(reservationDetailsModel);
                                    await _navigationService.PushAsync("OngoingBikeParkingPage");
                                }
                                else
                                {
                                    ViewModelLocator.ResetViewModel<OpenEndedOngoingParkingViewModel>();
                                    OpenEndedOngoingParkingViewModel viewModel = SimpleIoc.Default.GetInstance<OpenEndedOngoingParkingViewModel>();
                                    viewModel.Init(reservationDetailsModel);
                                    await _navigationService.PushAsync("OpenEndedOngoingParkingPage");
                                }
                            }
                            else
                            {
                                // An ended open-ended reservation opens the booking details page
                                // instead.
                                ViewModelLocator.ResetViewModel<OpenEndedBookingDetailsViewModel>();
                                OpenEndedBookingDetailsViewModel viewModel = SimpleIoc.Default.GetInstance<OpenEndedBookingDetailsViewModel>();
                                viewModel.Init(reservationDetailsModel);
                                await _navigationService.PushAsync("OpenEndedBookingDetailsPage");
                            }
                        }
                    }
                    else
                    {
                        // Fixed-Duration Reservation

                        ReservationDetailsDto reservationDetailsDto = await _parkingService.GetReservationDetailsAsync(Settings.SessionTicket, reservation.ReservationId);
                        if (reservationDetailsDto != null)
                        {
                            ReservationDetailsModel reservationDetailsModel = new ReservationDetailsModel(reservationDetailsDto);
                            // The ongoing page opens only when the reservation has started, has
                            // not ended and has not been cancelled. Any other case, such as a
                            // cancelled reservation that has a Start, opens the booking details
                            // page.
                            if (reservationDetailsDto.Start.HasValue && !reservationDetailsDto.End.HasValue && !reservationDetailsDto.CancellationDate.HasValue)
                            {
                                ViewModelLocator.ResetViewModel<OngoingParkingViewModel>();
                                OngoingParkingViewModel viewModel = SimpleIoc.Default.GetInstance<OngoingParkingViewModel>();
                                viewModel.Init(reservationDetailsModel);
                                await _navigationService.PushAsync("OngoingParkingPage");
                            }
                            else
                            {
                                ViewModelLocator.ResetViewModel<BookingDetailsViewModel>();
                                BookingDetailsViewModel viewModel = SimpleIoc.Default.GetInstance<BookingDetailsViewModel>();
                                viewModel.Init(reservationDetailsModel);
                                await _navigationService.PushAsync("BookingDetailsPage");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Runs on success, on failure and in the null-details case alike.
                IsBusy = false;
                HideProgressBar();
            }
        }

        private async void CurrentChargingSelectAction(ActiveChargingModel chargingProcess)
        {
            // As above, a null argument gives analytics a null id.
            Analytics.TrackEvent("SearchOnMap.CurrentChargingProcess", new Dictionary<string, string> { { "ChargingProcessId", chargingProcess?.ChargingProcessId.ToString() } });

            if (IsBusy) return;

            try
            {
                IsBusy = true;

                ShowProgressBar(TalsaliaResources.InProgressMessageOngoingCharging);

                ChargingProcessStatusResultDto processStatusResultDto = await _chargerService.GetChargingProcessStatus(Settings.SessionTicket, chargingProcess.ChargingProcessId);
                // A null or unsuccessful status leaves the user on the map with nothing shown.
                if (processStatusResultDto != null && processStatusResultDto.IsSuccessful)
                {
                    // A charge in progress opens the live page with only its id. A finished charge
                    // passes the whole status DTO to the details page.
                    if (processStatusResultDto.Status.IsChargingInProgress)
                    {
                        ViewModelLocator.ResetViewModel<OngoingChargingViewModel>();
                        OngoingChargingViewModel viewModel = SimpleIoc.Default.GetInstance<OngoingChargingViewModel>();
                        viewModel.ChargingProcessId = chargingProcess.ChargingProcessId;
                        await _navigationService.PushAsync("OngoingChargingPage");
                    }
                    else
                    {
                        ViewModelLocator.ResetViewModel<ChargingDetailsViewModel>();
                        ChargingDetailsViewModel viewModel = SimpleIoc.Default.GetInstance<ChargingDetailsViewModel>();
                        viewModel.Init(processStatusResultDto);
                        await _navigationService.PushAsync("ChargingDetailsPage");
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
                HideProgressBar();
            }
        }

        private async void CurrentStreetParkingSelectAction(ActiveStreetParkingModel streetParking)
        {
            Analytics.TrackEvent("SearchOnMap.CurrentStreetParking", new Dictionary<string, string> { { "StreetParkingId", streetParking?.StreetParkingId.ToString() } });

            if (IsBusy) return;

            try
            {
                IsBusy = true;

                ShowProgressBar(TalsaliaResources.InProgressMessageOngoingStreetParking);

                // Street parking details are fetched fresh rather than taken from the card model.
                StreetParkingDetailsDto parkingDetailsDto = await _streetParkingService.GetStreetParkingDetailsAsync(Settings.SessionTicket, streetParking.StreetParkingId);
                if (parkingDetailsDto != null)
                {
                    // A running parking opens the live page, and a stopped one opens the details
                    // page.
                    if (parkingDetailsDto.IsRunning)
                    {
                        ViewModelLocator.ResetViewModel<StreetParkingOngoingParkingViewModel>();
                        StreetParkingOngoingParkingViewModel viewModel = SimpleIoc.Default.GetInstance<StreetParkingOngoingParkingViewModel>();
                        viewModel.Init(parkingDetailsDto);
                        await _navigationService.PushAsync("StreetParkingOngoingParkingPage");
                    }
                    else
                    {
                        ViewModelLocator.ResetViewModel<StreetParkingDetailsViewModel>();
                        StreetParkingDetailsViewModel viewModel = SimpleIoc.Default.GetInstance<StreetParkingDetailsViewModel>();
                        viewModel.Init(parkingDetailsDto);
                        await _navigationService.PushAsync("StreetParkingDetailsPage");
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
                HideProgressBar();
            }
        }

        #endregion

        /// <summary>
        /// Toggles one service code in RequiredServices, shows a toast and refetches lots. IsBusy
        /// is not set here; the refetch sets and clears it.
        /// </summary>
        private async void ElectricChargerFilterChangeAction()
        {
            Analytics.TrackEvent("SearchOnMap.ChargeFilterTapped");

            if (IsBusy) return;

            try
            {
                // The toggle works on one code, so adding it twice is not possible through this
                // path.
                if (RequiredServices.Contains((int)Service.Dto.LotService.CAR_CHARGING))
                {
                    RequiredServices.Remove((int)Service.Dto.LotService.CAR_CHARGING);
                    ElectricChargerFilterImage = "charge_icon.png";
                    _toastService.Show(TalsaliaResources.ElectricChargerFilterTurnedOffMessage);
                }
                else
                {
                    RequiredServices.Add((int)Service.Dto.LotService.CAR_CHARGING);
                    ElectricChargerFilterImage = "charge_icon_active.png";
                    _toastService.Show(TalsaliaResources.ElectricChargerFilterTurnedOnMessage);
                }

                // The lot search runs in either mode, and DisplayParkingLots removes any zone
                // polygons before drawing pins.
                await DisplayParkingLotsForSearchCenter();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void LocateMeAction()
        {
            Analytics.TrackEvent("SearchOnMap.LocationTapped");

            if (IsBusy) return;

            try
            {
                // LocateUser returns null after showing its own message, so nothing else happens
                // in that case.
                var position = await LocateUser();
                if (position != null)
                {
                    // Same sequence as the InitMap handler: drop the search pin, move both
                    // centers, redraw the current layer, zoom.
                    RemoveCustomSearchCenterPin();

                    MapCenter = new TK.CustomMap.Position(position.Value.Latitude, position.Value.Longitude);
                    SearchCenter = new TK.CustomMap.Position(position.Value.Latitude, position.Value.Longitude);

                    if (IsStreetParkingMode)
                    {
                        RemoveParkingLotPins();
                        await DisplayParkingZonesForSearchCenter();
                    }
                    else
                    {
                        RemoveParkingZonePolygons();
                        await DisplayParkingLotsForSearchCenter();
                    }

                    ResetZoom();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void SearchItemSelectAction(SearchItem selectedItem)
        {
            // A null item is ignored before any analytics event is sent.
            if (selectedItem == null) return;

            Analytics.TrackEvent("SearchOnMap.LocationSearch", new Dictionary<string, string> { { "Location", selectedItem.Title + "," + selectedItem.SubTitle } });

            try
            {
                IsSearchModeEnabled = false;

                // Only geocoded addresses picked by a signed-in user are stored in the address
                // history. Picked history items have a different type and are not saved again.
                if (!string.IsNullOrWhiteSpace(Settings.SessionTicket))
                {
                    if (selectedItem.Type == SearchItemTypeEnum.GoogleAddress)
                    {
                        await _parkingService.SaveAddressSearchAsync(Settings.SessionTicket, selectedItem.Title, selectedItem.SubTitle, selectedItem.Location.Latitude, selectedItem.Location.Longitude);
                    }
                }

                // The chosen place becomes both the map center and the search center. A tolerance
                // of zero means the zone panel uses only the 45 m minimum.
                TK.CustomMap.Position newCenter = new TK.CustomMap.Position(selectedItem.Location.Latitude, selectedItem.Location.Longitude);
                MapCenter = newCenter;
                SearchCenter = newCenter;
                StreetParkingZoneTolerance = 0;
                // All pins, lot pins included, are cleared first, so exactly one custom search pin
                // remains. RemoveCustomSearchCenterPin relies on this when it calls
                // SingleOrDefault.
                CustomPins.Clear();
                AddNormalPin(selectedItem.Location, selectedItem.Title, selectedItem.SubTitle, "pin.png");

                if (IsStreetParkingMode)
                {
                    RemoveParkingLotPins();
                    await DisplayParkingZonesForSearchCenter();
                }
                else
                {
                    RemoveParkingZonePolygons();
                    await DisplayParkingLotsForSearchCenter();
                }

                ResetZoom();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Search mode is left in every outcome, including after an exception.
                IsSearchModeEnabled = false;
            }
        }

        private async void SearchAction(string searchParameter)
        {
            // An empty string closes search mode. A term that is short or whitespace after
            // trimming leaves the current results and mode unchanged.
            if (string.IsNullOrEmpty(searchParameter))
            {
                IsSearchModeEnabled = false;
                return;
            }

            CancellationTokenSource cts = null;

            try
            {
                if (searchParameter.Trim().Length >= SEARCH_TERM_MIN_LENGTH)
                {
                    IsBusy = true;

                    // Results from the previous term are cleared before the new lookups start.
                    SearchResults.Clear();
                    // Cancelling the older source signals the token that was passed to every
                    // lookup of the older DoSearch.
                    if (_cts != null)
                    {
                        _cts.Cancel();
                        _cts = null;
                    }
                    cts = new CancellationTokenSource();
                    _cts = cts;

                    bool isLoggedIn = !string.IsNullOrWhiteSpace(Settings.SessionTicket);

                    // Search mode is turned on before results arrive, so the list shows while
                    // groups are still being added.
                    IsSearchModeEnabled = true;

                    await DoSearch(searchParameter, isLoggedIn, cts.Token);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Only the search that still owns _cts clears busy state. If search A is replaced
                // by B, A's finally sees _cts equal to B's source and leaves IsBusy set until B
                // ends.
                if (_cts == cts)
                {
                    IsBusy = false;
                    _cts = null;
                }
            }
        }

        private async void StartStreetParkingAction()
        {
            if (IsBusy) return;

            try
            {
                // Skipped when the zone profile page is already the current page key, so repeated
                // taps push it at most once.
                string currentPage = _navigationService.CurrentPageKey;
                if (currentPage != "StreetParkingZoneProfilePage")
                {
                    IsBusy = true;

                    ShowProgressBar(TalsaliaResources.InProgressMessageZoneSelect);

                    // SelectedZoneCode is four characters here, because the command's CanExecute
                    // requires it.
                    StreetParkingZoneInfoResultDto zoneDetails = await _streetParkingService.GetParkingZoneProfileAsync(Settings.SessionTicket, SelectedZoneCode);
                    if (zoneDetails != null)
                    {
                        if (zoneDetails.IsSuccessful)
                        {
                            ViewModelLocator.ResetViewModel<StreetParkingZoneProfileViewModel>();
                            StreetParkingZoneProfileViewModel vm = SimpleIoc.Default.GetInstance<StreetParkingZoneProfileViewModel>();
                            vm.Init(zoneDetails.ZoneInfo);
                            await _navigationService.PushAsync("StreetParkingZoneProfilePage");
                        }
                        else
                        {
                            // Busy state and progress are cleared before the error dialog is
                            // awaited. Finally clears them again afterwards.
                            IsBusy = false;
                            HideProgressBar();
                            await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage(zoneDetails.ErrorCode), TalsaliaResources.ErrorText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
                HideProgressBar();
            }
        }

        #region Pins

        /// <summary>
        /// Builds a plain TKCustomMapPin, which is the search-center pin. Being plain rather than a
        /// ParkingLotPin is what RemoveParkingLotPins and RemoveCustomSearchCenterPin use to tell
        /// it apart.
        /// </summary>
        private void AddNormalPin(Position position, string title, string subTitle, string imageFileName)
        {
            // The anchor (0.5, 1.0) puts the bottom middle of the image on the position.
            TKCustomMapPin CustomPin = new TKCustomMapPin
            {
                Title = title,
                Subtitle = subTitle,
                Position = new TK.CustomMap.Position(position.Latitude, position.Longitude),
                IsCalloutClickable = false,
                ShowCallout = true,
                Image = ImageSource.FromFile(imageFileName),
                Anchor = new Point(0.5f, 1.0f)
            };

            CustomPins.Add(CustomPin);
        }

        #endregion Pins

        #region Search

        /// <summary>
        /// Starts all four lookups at once, then fills SearchResults group by group in whatever
        /// order they finish. History lookups start even for guests but are awaited only when
        /// signed in; without a ticket they return empty lists anyway.
        /// </summary>
        private async Task DoSearch(string searchParameter, bool isLoggedIn, CancellationToken ct)
        {
            // At most 2 results come from the address history and at most 2 from the parking
            // history.
            Task<List<SearchItem>> searchAddressHistoryTask = SearchAddressHistory(searchParameter, 2, ct);
            Task<List<SearchItem>> searchParkingHistoryTask = SearchParkingHistory(searchParameter, 2, ct);

            Task<List<SearchItem>> searchGooglePlacesTask = SearchGooglePlaces(searchParameter, ct);
            Task<List<SearchItem>> searchGoogleTask = SearchGoogle(searchParameter, ct);
            // The two external lookups are merged into one task, so place results and geocoding
            // results land in one Google group.
            Task<List<SearchItem>> combinedGoogleSearchTask = CombineAndFilterGoogleTasks(searchGooglePlacesTask, searchGoogleTask);

            List<Task<List<SearchItem>>> searchTasks = new List<Task<List<SearchItem>>>();

            if (isLoggedIn)
            {
                searchTasks.Add(searchAddressHistoryTask);
                searchTasks.Add(searchParkingHistoryTask);
            }

            searchTasks.Add(combinedGoogleSearchTask);

            try
            {
                // WhenAny returns the first finished task, and removing it before looping handles
                // each task exactly once. Awaiting that task rethrows its exception: a
                // cancellation ends the loop through the catch below, and other exceptions reach
                // SearchAction's catch.
                while (searchTasks.Count > 0)
                {
                    Task<List<SearchItem>> firstFinishedTask = await Task.WhenAny(searchTasks);
                    searchTasks.Remove(firstFinishedTask);

                    List<SearchItem> searchResult = await firstFinishedTask;

                    if (firstFinishedTask == searchAddressHistoryTask)
                    {
                        // An empty result adds no group. An existing group of the same type is
                        // cleared and refilled instead of being duplicated.
                        if (searchResult.Count > 0)
                        {
                            GroupedSearchItem addressGroup = SearchResults.FirstOrDefault(g => g.Type == SearchItemTypeEnum.AddressPreviouslyUsed);

                            if (addressGroup == null)
                            {
                                addressGroup = new GroupedSearchItem() { Type = SearchItemTypeEnum.AddressPreviouslyUsed };
                                addressGroup.LongName = TalsaliaResources.SearchGroupAddressHistory;
                                // ShortName is the first character of the localized group title.
                                addressGroup.ShortName = TalsaliaResources.SearchGroupAddressHistory.Substring(0, 1);
                                // Address history is always inserted at the top of the list.
                                SearchResults.Insert(0, addressGroup);
                            }
                            else
                            {
                                addressGroup.Clear();
                            }

                            addressGroup.AddRange(searchResult);
                        }
                    }

                    if (firstFinishedTask == searchParkingHistoryTask)
                    {
                        if (searchResult.Count > 0)
                        {
                            GroupedSearchItem parkingHistoryGroup = SearchResults.FirstOrDefault(g => g.Type == SearchItemTypeEnum.ParkingLotPreviouslyUsed);

                            if (parkingHistoryGroup == null)
                            {
                                parkingHistoryGroup = new GroupedSearchItem() { Type = SearchItemTypeEnum.ParkingLotPreviouslyUsed };
                                parkingHistoryGroup.LongName = TalsaliaResources.SearchGroupParkingHistory;
                                parkingHistoryGroup.ShortName = TalsaliaResources.SearchGroupParkingHistory.Substring(0, 1);

                                // Parking history is placed in front of the Google group when that
                                // group already exists.
                                GroupedSearchItem addressGroup = SearchResults.FirstOrDefault(g => g.Type == SearchItemTypeEnum.GoogleAddress);
                                if (addressGroup != null)
                                {
                                    // Both branches end on the Google group's own index. With
                                    // Google at index 1, 1 - 1 = 0 is not negative, so IndexOf
                                    // gives 1; at index 0, -1 clamps to 0. Either way parking
                                    // history goes directly before the Google group.
                                    int addToIndex = SearchResults.IndexOf(addressGroup) - 1;
                                    addToIndex = addToIndex < 0 ? 0 : SearchResults.IndexOf(addressGroup);
                                    SearchResults.Insert(addToIndex, parkingHistoryGroup);
                                }
                                else
                                {
                                    // If the Google group has not arrived yet it will be appended
                                    // later, so parking history still ends up before it.
                                    SearchResults.Add(parkingHistoryGroup);
                                }
                            }
                            else
                            {
                                parkingHistoryGroup.Clear();
                            }

                            parkingHistoryGroup.AddRange(searchResult);
                        }
                    }

                    if (firstFinishedTask == combinedGoogleSearchTask)
                    {
                        if (searchResult.Count > 0)
                        {
                            // Google results are always appended at the end.
                            GroupedSearchItem googleGroup = SearchResults.FirstOrDefault(g => g.Type == SearchItemTypeEnum.GoogleAddress);

                            if (googleGroup == null)
                            {
                                googleGroup = new GroupedSearchItem() { Type = SearchItemTypeEnum.GoogleAddress };
                                googleGroup.LongName = TalsaliaResources.SearchGroupGoogle;
                                googleGroup.ShortName = TalsaliaResources.SearchGroupGoogle.Substring(0, 1);
                                SearchResults.Add(googleGroup);
                            }
                            else
                            {
                                googleGroup.Clear();
                            }

                            googleGroup.AddRange(searchResult);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
        #endregion Search

        /// <summary>
        /// Picks the zoom around SearchCenter, falling back to MapCenter. In lot mode it tries to
        /// fit the nearest lot with open positions; otherwise it shows a small radius and a toast.
        /// </summary>
        private void ResetZoom()
        {
            TK.CustomMap.Position newCenter = new TK.CustomMap.Position();
            string toastMessage = string.Empty;

            if (SearchCenter != null)
            {
                newCenter = SearchCenter;
            }
            else if (MapCenter != null)
            {
                newCenter = MapCenter;
            }

            if (IsStreetParkingMode)
            {
                // Street mode always uses the fixed 500 m radius, whatever zones were found.
                MapRegion = MapSpan.FromCenterAndRadius(newCenter, Distance.FromMeters(STREET_PARKING_DEFAULT_ZOOM_RADIUS_METERS));
            }
            else
            {
                if (ParkingLots.Count > 0)
                {
                    // calculate the biggest zoom which is necessary to encompass the center and nearest open parking lot
                    // also see https://stackoverflow.com/questions/15319931/how-to-calculate-the-zoom-level-for-a-given-bounding-box-in-openstreetmap

                    AvailableParkingLotDto lot = ParkingLots
                        .Where(p => p.OpenPositions > 0)
                        .OrderBy(p => GoogleGeocodingService.GetDistance(newCenter.Latitude, newCenter.Longitude, p.Address.GeoLat.Value, p.Address.GeoLng.Value))
                        .FirstOrDefault();

                    // GetDistance's result is scaled by 1000 to meters. For example, a nearest
                    // open lot 0.5 away gives 500 m, then 500 × 1.2 = 600 m, which is above the
                    // 200 m floor. A lot 0.1 away gives 100, then 120, then 200 m.
                    if (lot != null)
                    {
                        double mapSpanRadiusMeters = GoogleGeocodingService.GetDistance(newCenter.Latitude, newCenter.Longitude, lot.Address.GeoLat.Value, lot.Address.GeoLng.Value) * 1000;
                        mapSpanRadiusMeters = mapSpanRadiusMeters * 1.2; // increase with 20% so that it's not entirely zoomed in to the bounding box (with the pins touching the screen border)
                        mapSpanRadiusMeters = Math.Max(mapSpanRadiusMeters, DEFAULT_ZOOM_RADIUS_METERS); // make sure it's not smaller than the default
                        MapRegion = MapSpan.FromCenterAndRadius(newCenter, Distance.FromMeters(mapSpanRadiusMeters));
                        return;
                    }
                }

                // Reached when there are no lots or none with open positions. The toast reports
                // the 50 000 m search radius as 50.
                if (newCenter != null)
                {
                    MapRegion = MapSpan.FromCenterAndRadius(newCenter, Distance.FromMeters(DEFAULT_ZOOM_RADIUS_METERS));
                    toastMessage = String.Format(TalsaliaResources.WeHaveNoOpenLotAroundYouText, DEFAULT_SEARCH_RADIUS_METERS / 1000d);
                    _toastService.Show(toastMessage);
                }
            }
        }

        /// <summary>
        /// Waits for both external lookups, drops geocoding hits that share a non-null PlaceId with
        /// a place hit, and returns the merged list sorted by distance from MapCenter. results[0]
        /// holds the place results and results[1] the geocoding results, matching the order of the
        /// list given to WhenAll.
        /// </summary>
        private async Task<List<SearchItem>> CombineAndFilterGoogleTasks(Task<List<SearchItem>> placesTask, Task<List<SearchItem>> geocodeTask)
        {
            try
            {
                // runn the tasks in parallel

                List<SearchItem>[] results = await Task.WhenAll(new List<Task<List<SearchItem>>> { placesTask, geocodeTask });

                // filter placeIds
                results[0].ForEach(item =>
                {
                    // The match is looked up before the null check, but removal happens only when
                    // the place item has a PlaceId, so items without one are never treated as
                    // duplicates.
                    SearchItem google = results[1].FirstOrDefault(i => i.PlaceId == item.PlaceId);
                    if (item.PlaceId != null && google != null)
                    {
                        results[1].Remove(google);
                    }
                });

                // sort by distance

                if (MapCenter != null)
                {
                    // sorted:
                    return results
                        .SelectMany(result => result)
                        .OrderBy(r => GoogleGeocodingService.GetDistance(MapCenter.Latitude, MapCenter.Longitude, r.Location.Latitude, r.Location.Longitude))
                        .ToList();
                }

                // not-sorted:
                return results.SelectMany(result => result).ToList();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception placesAndGeocodeException)
            {
                // Fallback after a failure: if exactly one of the two tasks faulted or was
                // cancelled, the other's result is returned unfiltered and unsorted. When both
                // failed, neither branch matches and an empty list follows. The original exception
                // is tracked only when no fallback result is returned.
                try
                {
                    // concurrency failed

                    if ((placesTask.IsFaulted || placesTask.IsCanceled) && !geocodeTask.IsFaulted && !geocodeTask.IsCanceled)
                    {
                        return await geocodeTask;
                    }
                    else if (!placesTask.IsFaulted && !placesTask.IsCanceled && (geocodeTask.IsFaulted || geocodeTask.IsCanceled))
                    {
                        return await placesTask;
                    }
                }
                catch (Exception geocodingException)
                {
                    Crashes.TrackError(geocodingException);
                }

                Crashes.TrackError(placesAndGeocodeException);
            }

            // A caught cancellation also ends here with an empty list.
            return new List<SearchItem>();
        }

        /// <summary>
        /// Throws at once if the search was already cancelled. Otherwise it asks the parking
        /// service for up to maxNumberOfResults saved addresses and maps them to items with a clock
        /// icon.
        /// </summary>
        private async Task<List<SearchItem>> SearchAddressHistory(string searchParameter, int maxNumberOfResults, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            List<SearchItem> results = new List<SearchItem>();

            // A guest gets an empty list, which is why DoSearch can start this task before
            // checking the login.
            if (!string.IsNullOrWhiteSpace(Settings.SessionTicket))
            {
                List<HistorySearchItemDto> addressHistoryResults = await _parkingService.SearchAddressHistoryAsync(Settings.SessionTicket, searchParameter, maxNumberOfResults, ct);

                foreach (HistorySearchItemDto item in addressHistoryResults)
                {
                    results.Add(new SearchItem()
                    {
                        Title = item.Address1.TrimIfNotNull(),
                        SubTitle = item.Address2.TrimIfNotNull(),
                        Type = Model.SearchItemTypeEnum.AddressPreviouslyUsed,
                        IconFileName = "clock_icon.png",
                        Location = new Position(item.Latitude, item.Longitude)
                    });
                }
            }

            return results;
        }

        /// <summary>
        /// Same shape as the address history, but for parking lots used before. These items carry
        /// the lot's image URL.
        /// </summary>
        private async Task<List<SearchItem>> SearchParkingHistory(string searchParameter, int maxNumberOfResults, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            List<SearchItem> results = new List<SearchItem>();

            // A guest gets an empty list here as well.
            if (!string.IsNullOrWhiteSpace(Settings.SessionTicket))
            {
                List<ReservationSearchItemDto> reservationHistoryResults = await _parkingService.SearchReservationLotsAsync(Settings.SessionTicket, searchParameter, maxNumberOfResults, ct);

                foreach (var item in reservationHistoryResults)
                {
                    results.Add(new SearchItem()
                    {
                        Title = item.ParkingLotName.TrimIfNotNull(),
                        SubTitle = item.Address.TrimIfNotNull(),
                        Type = Model.SearchItemTypeEnum.ParkingLotPreviouslyUsed,
                        ImageUrl = item.DefaultImageUrl,
                        IconFileName = "near_location_icon.png",
                        Location = new Position(item.Latitude, item.Longitude)
                    });
                }
            }

            return results;
        }

        /// <summary>
        /// Geocodes the term in the current UI language and passes MapCenter to the service when it
        /// is known. Only results with both a street line and a zip-and-city line are kept.
        /// </summary>
        private async Task<List<SearchItem>> SearchGoogle(string searchParameter, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            List<SearchItem> results = new List<SearchItem>();
            var lang = _localizeService.GetCurrentCultureInfo().TwoLetterISOLanguageName;

            IEnumerable<GeocodedAddressModel> geocodingResult;
            if (MapCenter != null)
            {
                geocodingResult = await _geocodingService.GeocodeAsync(searchParameter, lang, MapCenter.Latitude, MapCenter.Longitude, ct);
            }
            else
            {
                geocodingResult = await _geocodingService.GeocodeAsync(searchParameter, lang, ct);
            }

            if (geocodingResult != null)
            {
                foreach (GeocodedAddressModel result in geocodingResult)
                {
                    // Trim removes the joining space when a part is missing. A street with no
                    // number keeps just the street name, and no street and no number gives an
                    // empty title, which is skipped below.
                    string title = $"{result.Street} {result.StreetNumber}".Trim();
                    string subtitle = $"{result.ZipCode} {result.City}".Trim();

                    if (!string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(subtitle))
                    {
                        results.Add(new SearchItem()
                        {
                            Title = title,
                            SubTitle = subtitle,
                            Type = Model.SearchItemTypeEnum.GoogleAddress,
                            IconFileName = "search_icon.png",
                            Location = new Position(result.AddressLocation.Latitude, result.AddressLocation.Longitude),
                            PlaceId = result.PlaceId
                        });
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Place search with the same language and center handling. The result's name and formatted
        /// address must both be present, and items are tagged GoogleAddress so they share one group
        /// with the geocoding hits.
        /// </summary>
        private async Task<List<SearchItem>> SearchGooglePlaces(string searchParameter, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            List<SearchItem> results = new List<SearchItem>();
            var lang = _localizeService.GetCurrentCultureInfo().TwoLetterISOLanguageName;

            IEnumerable<PlacesAddressModel> placesResult;
            if (MapCenter != null)
            {
                placesResult = await _placesService.SearchPlaceAsync(searchParameter, lang, MapCenter.Latitude, MapCenter.Longitude, ct);
            }
            else
            {
                placesResult = await _placesService.SearchPlaceAsync(searchParameter, lang, ct);
            }

            if (placesResult != null)
            {
                foreach (PlacesAddressModel result in placesResult)
                {
                    string title = result.Name;
                    string subtitle = result.FormattedAddress;

                    if (!string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(subtitle))
                    {
                        results.Add(new SearchItem()
                        {
                            Title = title,
                            SubTitle = subtitle,
                            Type = Model.SearchItemTypeEnum.GoogleAddress,
                            IconFileName = "search_icon.png",
                            Location = new Position(result.AddressLocation.Latitude, result.AddressLocation.Longitude),
                            PlaceId = result.PlaceId
                        });
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Opens the search parameters page through PushModalAndWrapAsync with the current
        /// TimeFrame and RequiredServices objects. IsBusy is cleared as soon as the push completes.
        /// </summary>
        private async void ChangeSearchParamsAction()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                ViewModelLocator.ResetViewModel<ParkingSearchParametersViewModel>();
                ParkingSearchParametersViewModel vm = SimpleIoc.Default.GetInstance<ParkingSearchParametersViewModel>();
                vm.Init(TimeFrame, RequiredServices);
                await _navigationService.PushModalAndWrapAsync("ParkingSearchParametersPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void PinSelectedAction(TKCustomMapPin selectedPin)
        {
            Analytics.TrackEvent("SearchOnMap.PinTapped");

            // Only ParkingLotPin taps lead anywhere. The search-center pin casts to null and is
            // ignored.
            ParkingLotPin parkingLotPin = selectedPin as ParkingLotPin;

            if (IsBusy)
            {
                if (parkingLotPin != null)
                {
                    // deselect pin so it can be tapped again
                    SelectedPin = null;
                }

                return;
            }

            try
            {
                // Note: when tapping the same pin consecutive times the MapPinSelectedAction will not be invoked the second time,
                // thus the select state must be cleared when returning back to this page or when busy for consecutive tap support

                string currentPage = _navigationService.CurrentPageKey;
                // Skipped while either lot profile page is already current, so rapid taps push at
                // most one profile.
                if (currentPage != "OpenEndedParkingLotProfilePage" &&
                    currentPage != "ParkingLotProfilePage")
                {
                    // Only lots with open positions open a profile. A tap on a full lot does
                    // nothing here.
                    if (parkingLotPin != null && parkingLotPin.IsOpen)
                    {
                        IsBusy = true;

                        ShowProgressBar(TalsaliaResources.InProgressMessagePinSelect);

                        // Open-ended mode needs no duration. Fixed mode needs a positive duration
                        // from TimeFrame.
                        if (TimeFrame.IsOpenEndedParking)
                        {
                            OpenEndedParkingPositionSearchResultDto searchResult = await _openEndedParkingService.SearchPositionInAParkingLotAsync(Settings.SessionTicket, parkingLotPin.ParkingLotId, Settings.UserLanguage, RequiredServices);
                            if (searchResult != null)
                            {
                                ViewModelLocator.ResetViewModel<OpenEndedParkingLotProfileViewModel>();
                                OpenEndedParkingLotProfileViewModel vm = SimpleIoc.Default.GetInstance<OpenEndedParkingLotProfileViewModel>();
                                vm.Init(searchResult, RequiredServices);
                                await _navigationService.PushAsync("OpenEndedParkingLotProfilePage");
                            }
                            else
                            {
                                // A null result refreshes the lots instead of navigating. The
                                // refresh also clears IsBusy inside its own finally.
                                await DisplayParkingLotsForSearchCenter();
                            }
                        }
                        else
                        {
                            int duration = TimeFrame.GetDurationMins();

                            // A zero or negative duration shows the invalid-date error instead of
                            // searching.
                            if (duration > 0)
                            {
                                ParkingPositionSearchResultDto searchResult = await _parkingService.SearchPositionInAParkingLotAsync(Settings.SessionTicket, parkingLotPin.ParkingLotId, TimeFrame.StartDate, duration, Settings.UserLanguage, RequiredServices);
                                // A result without position information is handled like a null
                                // result.
                                if (searchResult != null && searchResult.ParkingPositionInformation != null)
                                {
                                    ViewModelLocator.ResetViewModel<ParkingLotProfileViewModel>();
                                    ParkingLotProfileViewModel vm = SimpleIoc.Default.GetInstance<ParkingLotProfileViewModel>();
                                    vm.Init(searchResult, TimeFrame, RequiredServices);
                                    await _navigationService.PushAsync("ParkingLotProfilePage");
                                }
                                else
                                {
                                    await DisplayParkingLotsForSearchCenter();
                                }
                            }
                            else
                            {
                                HideProgressBar();
                                await _dialogService.ShowError(ServerErrorMessages.GetLocalizedMessage("error_reservation_date_invalid"), TalsaliaResources.ErrorText, "OK", () =>
                                {

                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;

                // Deselects only open lot pins that went through the tap path, so the same pin can
                // be tapped again after returning (see the note above).
                if (parkingLotPin != null && parkingLotPin.IsOpen)
                {
                    SelectedPin = null;
                }

                HideProgressBar();
            }
        }
        #endregion

        #region Core Methods


        /// <summary>
        /// Fetches zones around SearchCenter, stores them, redraws the polygons and recomputes the
        /// selector panel. An unsuccessful result shows the server's localized error. With no
        /// SearchCenter nothing happens, and a null result leaves the existing polygons in place.
        /// </summary>
        public async Task DisplayParkingZonesForSearchCenter()
        {
            try
            {
                if (SearchCenter != null)
                {
                    IsBusy = true;

                    ShowProgressBar(TalsaliaResources.InProgressMessageShowZones);

                    // Cleared before the request, so a failed request leaves an empty zone list.
                    ParkingZones.Clear();

                    StreetParkingSearchResultDto result = await _streetParkingService.SearchParkingZonesAsync(SearchCenter.Latitude, SearchCenter.Longitude);
                    if (result != null)
                    {
                        if (result.IsSuccessful)
                        {
                            // The order matters: polygons must exist before the selector panel
                            // tests the search center against them.
                            ParkingZones = result.Zones;
                            DisplayParkingZones();
                            DisplayParkingZoneSelectorPanel();
                        }
                        else
                        {
                            HideProgressBar();

                            await _dialogService.ShowError(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), TalsaliaResources.ErrorText, "OK", () =>
                            {

                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
                HideProgressBar();
            }
        }

        /// <summary>
        /// Fetches lots within the 50 km radius around SearchCenter, then redraws the pins.
        /// Open-ended searches send the session ticket; fixed-duration searches send the start date
        /// and duration instead.
        /// </summary>
        public async Task DisplayParkingLotsForSearchCenter()
        {
            try
            {
                if (SearchCenter != null)
                {
                    IsBusy = true;

                    ShowProgressBar(TalsaliaResources.InProgressMessageShowLots);

                    // Cleared first, so ResetZoom sees no lots if the request throws.
                    ParkingLots.Clear();

                    if (TimeFrame.IsOpenEndedParking)
                    {
                        ParkingLots = await _openEndedParkingService.SearchParkingLotsAsync(Settings.SessionTicket, SearchCenter.Latitude, SearchCenter.Longitude, DEFAULT_SEARCH_RADIUS_METERS, _localizeService.GetCurrentCultureInfo().TwoLetterISOLanguageName, RequiredServices);
                    }
                    else
                    {
                        int duration = TimeFrame.GetDurationMins();

                        ParkingLots = await _parkingService.SearchParkingLotsAsync(SearchCenter.Latitude, SearchCenter.Longitude, DEFAULT_SEARCH_RADIUS_METERS, TimeFrame.StartDate, duration, _localizeService.GetCurrentCultureInfo().TwoLetterISOLanguageName, RequiredServices);
                    }

                    DisplayParkingLots();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
                HideProgressBar();
            }
        }

        /// <summary>
        /// Removes only ParkingLotPin pins and keeps the custom search pin. The pins are copied to
        /// a list first, because CustomPins cannot be changed while it is being enumerated.
        /// </summary>
        private void RemoveParkingLotPins()
        {
            List<ParkingLotPin> parkingLotPins = CustomPins.OfType<ParkingLotPin>().ToList();
            foreach (var pin in parkingLotPins)
            {
                CustomPins.Remove(pin);
            }
        }

        private void RemoveParkingZonePolygons()
        {
            CustomPolygons.Clear();
        }

        /// <summary>
        /// Chooses the pin file from five flags: open or full first, then gate, then charger, bike
        /// and instant parking. Without a gate, instant parking is ignored and the charger counts
        /// only with bike parking: an open lot without a gate, with bike parking and a charger,
        /// gives onlychargerpin_b.png, and without bike parking gives onlychargerpin.png either
        /// way. Full lots get the same names with _full added.
        /// </summary>
        private string GetParkingLotPinImage(bool hasOpenPosition, bool hasGate, bool hasElectricCharger, bool hasInstantParking, bool hasBikeParking)
        {
            // note, in Open-Ended mode we don't necessarily show open pins because that is the result of a free search

            if (hasOpenPosition)
            {
                if (!hasGate)
                {
                    if (hasBikeParking)
                    {
                        return hasElectricCharger ? "onlychargerpin_b.png" : "onlybikepin.png";
                    }

                    return "onlychargerpin.png";
                }
                else
                {
                    if (hasElectricCharger)
                    {
                        if (hasBikeParking)
                        {
                            return hasInstantParking ? "parkinglotpin_e_i_b.png" : "parkinglotpin_e_b.png";
                        }

                        return hasInstantParking ? "parkinglotpin_e_i.png" : "parkinglotpin_e.png";
                    }
                    else
                    {
                        if (hasBikeParking)
                        {
                            return hasInstantParking ? "parkinglotpin_i_b.png" : "parkinglotpin_b.png";
                        }

                        return hasInstantParking ? "parkinglotpin_i.png" : "parkinglotpin.png";
                    }
                }
            }
            else
            {
                if (!hasGate)
                {
                    if (hasBikeParking)
                    {
                        return hasElectricCharger ? "onlychargerpin_b_full.png" : "onlybikepin_full.png";
                    }

                    return "onlychargerpin_full.png";
                }
                else if (hasElectricCharger)
                {
                    if (hasBikeParking)
                    {
                        return hasInstantParking ? "parkinglotpin_e_i_b_full.png" : "parkinglotpin_e_b_full.png";
                    }

                    return hasInstantParking ? "parkinglotpin_e_i_full.png" : "parkinglotpin_e_full.png";
                }
                else
                {
                    if (hasBikeParking)
                    {
                        return hasInstantParking ? "parkinglotpin_i_b_full.png" : "parkinglotpin_b_full.png";
                    }

                    return hasInstantParking ? "parkinglotpin_i_full.png" : "parkinglotpin_full.png";
                }
            }
        }

        /// <summary>
        /// Redraws all lot pins from ParkingLots and removes polygons and old lot pins first. The
        /// search pin stays.
        /// </summary>
        private void DisplayParkingLots()
        {
            RemoveParkingZonePolygons();
            RemoveParkingLotPins();

            // Lots whose LowestPrice is -1 get no pin.
            foreach (var parkingLot in ParkingLots.Where(p => p.LowestPrice != -1))
            {
                // Any non-zero OpenPositions counts as open here, whereas ResetZoom only considers
                // OpenPositions greater than 0.
                bool hasOpenPosition = parkingLot.OpenPositions != 0;

                string pinImage = GetParkingLotPinImage(hasOpenPosition, parkingLot.IsGateAvailable, parkingLot.HasElectricCharger, parkingLot.HasInstantParking, parkingLot.IsBikeIntegrationAvailable);

                // The label offset is a fraction of the pin image height and depends on platform
                // and on whether the image shows a charger or instant marker. On other platforms
                // it stays 0.
                float verticalCorrection = 0;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // vertical correction is relative to the pin image height
                    if (parkingLot.HasElectricCharger || parkingLot.HasInstantParking)
                    {
                        verticalCorrection = 0.15f;
                    }
                    else
                    {
                        verticalCorrection = 0.1f;
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    if (parkingLot.HasElectricCharger || parkingLot.HasInstantParking)
                    {
                        verticalCorrection = 0.05f;
                    }
                    else
                    {
                        verticalCorrection = 0.12f;
                    }
                }

                // The price label is set only for gated lots and is formatted with F0, so 350.4
                // becomes 350. IsOpen is the flag PinSelectedAction checks before opening a
                // profile.
                ParkingLotPin ParkingLotPin = new ParkingLotPin
                {
                    ParkingLotId = parkingLot.ParkingLotId,
                    ParkingLotName = parkingLot.Name,
                    Title = parkingLot.Name,
                    Subtitle = hasOpenPosition ? null : TalsaliaResources.NoAvailablePositionOnTheRequestedDate,
                    Image = ImageSource.FromFile(pinImage),
                    Anchor = new Point(0.5f, 1.0f),
                    PinTitle = parkingLot.IsGateAvailable ? parkingLot.LowestPrice.ToString("F0") : null,
                    PinSubTitle = parkingLot.IsGateAvailable ? "Ft" : null,
                    PinTitleVerticalCorrection = verticalCorrection,
                    Position = new TK.CustomMap.Position(parkingLot.Address.GeoLat.Value, parkingLot.Address.GeoLng.Value),
                    IsDraggable = false,
                    IsVisible = true,
                    IsCalloutClickable = false,
                    ShowCallout = true,
                    IsOpen = hasOpenPosition
                };

                // Pins are added one by one, so each addition raises a separate collection change.
                CustomPins.Add(ParkingLotPin);
            }
        }

        /// <summary>
        /// Rebuilds the polygons. Every polygon of every zone becomes a ParkingZonePolygon carrying
        /// its zone code, so one zone can add several polygons.
        /// </summary>
        private void DisplayParkingZones()
        {
            RemoveParkingLotPins();
            RemoveParkingZonePolygons();

            ObservableCollection<TKPolygon> polygons = new ObservableCollection<TKPolygon>();

            foreach (AvailableParkingZoneDto zone in ParkingZones)
            {
                foreach (StreetParkingZonePolygonDto polygonData in zone.Polygons)
                {
                    ParkingZonePolygon polygon = new ParkingZonePolygon
                    {
                        ParkingZoneCode = zone.ZoneCode,
                        Coordinates = new List<TK.CustomMap.Position>()
                    };

                    // Each polygon's Bounds list becomes its coordinate list, keeping the
                    // service's point order.
                    foreach (StreetParkingZoneCoordDto coordinate in polygonData.Bounds)
                    {
                        polygon.Coordinates.Add(new TK.CustomMap.Position(coordinate.Latitude, coordinate.Longitude));
                    }

                    polygons.Add(polygon);
                }
            }

            // Assigning a new collection replaces the bound one in a single change. Then all
            // polygons get the default colors.
            CustomPolygons = polygons;
            ColorZones(null);
        }

        /// <summary>
        /// Decides whether the search center picks a zone by itself or whether the user must choose
        /// among nearby zones, and updates NearbyParkingZones and the highlight to match.
        /// </summary>
        private void DisplayParkingZoneSelectorPanel()
        {
            if (SearchCenter != null && CustomPolygons != null)
            {
                // find current tapped zone and zones that are within the buffer tolerance radius range

                ParkingZonePolygon currentZone = null;
                List<ParkingZonePolygon> nearbyZones = new List<ParkingZonePolygon>();

                // For example, a tolerance of 0 after a picked search item gives max(0, 45) = 45
                // m, while a GPS fix accurate to 80 m gives 80 m.
                double zoneTolerance = Math.Max(StreetParkingZoneTolerance, MINIMUM_STREET_PARKING_ZONE_TOLERANCE_METERS);

                foreach (TKPolygon overlay in CustomPolygons)
                {
                    ParkingZonePolygon zone = overlay as ParkingZonePolygon;
                    if (zone != null)
                    {
                        // A zone that contains the center becomes currentZone; zones whose edge
                        // lies within the tolerance are only neighbors. The list keeps one entry
                        // per zone code, since one zone can have several polygons.
                        if (GmsPolyUtil.ContainsLocation(SearchCenter, zone.Coordinates, true))
                        {
                            currentZone = zone;
                            if (!nearbyZones.Any(z => z.ParkingZoneCode == zone.ParkingZoneCode))
                            {
                                nearbyZones.Add(zone);
                            }
                        }
                        else if (GmsPolyUtil.IsLocationOnEdge(SearchCenter, zone.Coordinates, true, zoneTolerance))
                        {
                            if (!nearbyZones.Any(z => z.ParkingZoneCode == zone.ParkingZoneCode))
                            {
                                nearbyZones.Add(zone);
                            }
                        }
                    }
                }

                // if the tapped position is only in its own zone set it as the selected zone, otherwise clear selection

                if (currentZone != null && !nearbyZones.Any(z => z.ParkingZoneCode != currentZone.ParkingZoneCode))
                {
                    // no other zone is nearby, remove the current zone from the nearby zone list
                    nearbyZones.Remove(currentZone);

                    // Reached when the center lies inside a zone and no other zone code is nearby,
                    // so that zone is preselected and highlighted.
                    SelectedZoneCode = currentZone.ParkingZoneCode;
                    ColorZones(currentZone);
                }
                else
                {
                    // Near a boundary, or outside every zone, the selection is cleared and the
                    // user picks from NearbyParkingZones.
                    SelectedZoneCode = string.Empty;
                    ColorZones(null);
                }

                NearbyParkingZones.Clear();

                // The nearby list is sorted by zone code.
                foreach (ParkingZonePolygon z in nearbyZones.OrderBy(z => z.ParkingZoneCode))
                {
                    NearbyParkingZones.Add(z);
                }

                RaisePropertyChanged(() => HasAnyHearbyParkingZones);
            }
        }

        /// <summary>
        /// Returns the device position, or null after any dialog it shows: permission not granted,
        /// geolocation off, no fix, or an exception. LocationDetectionInProgress is on for the
        /// whole call, which disables LocateMeCommand.
        /// </summary>
        private async Task<Position?> LocateUser()
        {
            try
            {
                LocationDetectionInProgress = true;

                var status = await CheckPermissions(Permission.Location);
                if (status == PermissionStatus.Granted)
                {
                    // Tested on iOS 13.3 - when the location is shared with approximation, even the 
                    // "actual" location is not accurate. In this case the GPS can fail.

                    IsShowingUser = true;

                    // The shared geolocator gets its desired accuracy set on every call.
                    var locator = CrossGeolocator.Current;
                    locator.DesiredAccuracy = DESIRED_ACCURACY_METERS;
                    bool geolocationEnabled = locator.IsGeolocationAvailable && locator.IsGeolocationEnabled;
                    if (geolocationEnabled)
                    {
                        var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(GEOLOCATION_TIMEOUT_SECONDS));
                        if (position != null)
                        {
                            // For example, an accuracy of 80 m sets the tolerance to 80, while an
                            // accuracy of 20 m is raised to 45.
                            StreetParkingZoneTolerance = Math.Max(position.Accuracy, MINIMUM_STREET_PARKING_ZONE_TOLERANCE_METERS);
                            return new Position(position.Latitude, position.Longitude);
                        }
                        else
                        {
                            Analytics.TrackEvent("SearchOnMap.GeolocationFailed");

                            await _dialogService.ShowError(TalsaliaResources.FailedToDetectLocationMessage, TalsaliaResources.ErrorText, "OK", () =>
                            {

                            });
                        }
                    }
                    else
                    {
                        Analytics.TrackEvent("SearchOnMap.GeolocationDisabled");
                        await _dialogService.ShowMessage(TalsaliaResources.GeolocationDisabledMessage, TalsaliaResources.InformationText);
                    }
                }
                else
                {
                    IsShowingUser = false;

                    // An Unknown status shows no message; every other non-granted status shows the
                    // disabled message.
                    if (status != PermissionStatus.Unknown)
                    {
                        Analytics.TrackEvent("SearchOnMap.GeolocationPermissionDenied");
                        await _dialogService.ShowMessage(TalsaliaResources.GeolocationDisabledMessage, TalsaliaResources.InformationText);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                Analytics.TrackEvent("SearchOnMap.GeolocationFailed");
                await _dialogService.ShowError(TalsaliaResources.FailedToDetectLocationMessage, TalsaliaResources.ErrorText, "OK", () =>
                {

                });
            }
            finally
            {
                // Cleared in every path, so the locate button becomes enabled again even after an
                // exception.
                LocationDetectionInProgress = false;
            }

            return null;
        }

        /// <summary>
        /// Returns the location permission status and requests it when needed. On iOS a Denied
        /// status only offers to open app settings and returns Denied without a request; on other
        /// platforms Denied leads to a request.
        /// </summary>
        private async Task<PermissionStatus> CheckPermissions(Permission permission)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

            bool request = false;
            if (status == PermissionStatus.Denied)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    bool confirmed = await _dialogService.ShowMessage(TalsaliaResources.EnableGeolocationConfirmationMessage, TalsaliaResources.ConfirmationText, "OK", TalsaliaResources.CancelButtonText.ToUpperInvariant(), (c) =>
                    {

                    });
                    if (confirmed)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    return status;
                }
                else
                {
                    request = true;
                }
            }

            // iOS 14.0 or higher
            // the permission status can return Unknown...
            //
            // iOS will only show the system modal on the first request.
            // I.e. If you call RequestPermissionsAsync again, it will just immediately return the result without showing the modal.

            if (request || status != PermissionStatus.Granted)
            {
                // A rationale message is shown first when the plugin reports that one is due.
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                {
                    await _dialogService.ShowMessage(TalsaliaResources.GeolocationRationaleMessage, TalsaliaResources.InformationText);
                }

                string iOSVersion = CrossDeviceInfo.Current.Version;
                // On iOS, when the device version string begins with 14, the request is started
                // without being awaited and the status is polled every 50 ms until it is no longer
                // Unknown. Elsewhere the request's result for this permission is used when it is
                // present.
                if (Device.RuntimePlatform == Device.iOS && iOSVersion.StartsWith("14"))
                {
                    // this enforces the showing of the native location permission dialog,
                    // it will return immediately most of the time as RequestPermissionsAsync returns immediately
                    // during that time we check for the permission result...

                    CrossPermissions.Current.RequestPermissionsAsync(new Permission[] { permission });
                    do
                    {
                        await Task.Delay(50);
                    }
                    while ((status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission)) == PermissionStatus.Unknown);
                }
                else
                {
                    var newStatus = await CrossPermissions.Current.RequestPermissionsAsync(new Permission[] { permission });
                    if (newStatus.ContainsKey(permission))
                    {
                        status = newStatus[permission];
                    }
                }
                // Any result other than Granted or Denied, such as Restricted, offers to open app
                // settings, and the status is returned unchanged.
                if (status != PermissionStatus.Granted && status != PermissionStatus.Denied)
                {
                    bool confirmed = await _dialogService.ShowMessage(TalsaliaResources.EnableGeolocationConfirmationMessage, TalsaliaResources.ConfirmationText, "OK", TalsaliaResources.CancelButtonText.ToUpperInvariant(), (c) =>
                    {

                    });
                    if (confirmed)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    return status;
                }
            }

            return status;
        }


        /// <summary>
        /// Removes the one pin that is not a ParkingLotPin. SingleOrDefault expects at most one
        /// such pin and throws if there are more.
        /// </summary>
        private void RemoveCustomSearchCenterPin()
        {
            TKCustomMapPin searchPin = CustomPins.SingleOrDefault(p => !(p is ParkingLotPin));
            if (searchPin != null)
            {
                CustomPins.Remove(searchPin);
            }
        }

        /// <summary>
        /// Reloads reservation, charging and street parking from one call. Each old model's timer
        /// is stopped before it is replaced, and each model is rebuilt from scratch; a null DTO
        /// leaves all three untouched.
        /// </summary>
        private async Task UpdateCurrentActivities()
        {
            if (string.IsNullOrWhiteSpace(Settings.SessionTicket))
            {
                return;
            }

            // Guests and busy states return without touching the existing activity models.
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                ShowProgressBar(TalsaliaResources.InProgressMessageUpdateActivities);

                CurrentActivitiesDto currentActivities = await _parkingService.GetCurrentActivitiesAsync(Settings.SessionTicket);

                if (currentActivities != null)
                {
                    // reservation
                    ActiveReservation?.StopTimer();
                    // Setting null first makes the Has flag turn false when the server reports no
                    // reservation.
                    ActiveReservation = null;
                    if (currentActivities.CurrentReservation != null)
                    {
                        UpdateCurrentReservation(currentActivities.CurrentReservation);
                    }

                    // charging process
                    ActiveChargingProcess?.StopTimer();
                    ActiveChargingProcess = null;
                    if (currentActivities.CurrentCharging != null)
                    {
                        UpdateCurrentChargingProcess(currentActivities.CurrentCharging);
                    }

                    // street parking
                    ActiveStreetParking?.StopTimer();
                    ActiveStreetParking = null;
                    if (currentActivities.CurrentStreetParking != null)
                    {
                        UpdateCurrentStreetParking(currentActivities.CurrentStreetParking);
                    }
                }
            }
            catch (Exception ex)
            {
                // The user id is attached to the crash report for this method.
                IDictionary<string, string> properties = new Dictionary<string, string>{
                    { "Method", "UpdateCurrentActivities" },
                    { "UserId", Settings.UserId },
                };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                IsBusy = false;
                HideProgressBar();
            }
        }

        /// <summary>
        /// Handles three states: not started (countdown to PlannedStart), started with a PlannedEnd
        /// (remaining time), and started without a PlannedEnd (elapsed time, open-ended). The
        /// IsOpenEnded value set here drives the routing in CurrentReservationSelectAction.
        /// </summary>
        private void UpdateCurrentReservation(CurrentReservationDto reservation)
        {
            ActiveReservationModel newReservation = new ActiveReservationModel
            {
                ReservationId = reservation.ReservationId,
                Header = TalsaliaResources.TapHereToGoToParkingDetails,
                PassId = reservation.PassId,
                CarType = reservation.CarType
            };

            if (reservation.Start == null)
            {
                newReservation.Icon = "booked_black_icon.png";
                newReservation.EventDate = reservation.PlannedStart;
                newReservation.Title = TalsaliaResources.TimeUntilTheStartOfParking;
                newReservation.IsOpenEnded = false;
            }
            else
            {
                if (reservation.PlannedEnd != null)
                {
                    newReservation.Icon = "clock_black_icon.png";
                    newReservation.EventDate = reservation.PlannedEnd.Value;
                    newReservation.Title = TalsaliaResources.RemainingParkingTimeText;
                    newReservation.IsOpenEnded = false;
                }
                else
                {
                    newReservation.Icon = "clock_black_icon.png";
                    newReservation.EventDate = reservation.Start.Value;
                    newReservation.Title = TalsaliaResources.ElapsedParkingTime;
                    newReservation.IsOpenEnded = true;
                }
            }

            // Update runs before the model is published, then its timer starts.
            // UpdateCurrentActivities, Deactivate and Cleanup stop it again.
            newReservation.Update();

            ActiveReservation = newReservation;
            ActiveReservation.StartTimer();
        }

        /// <summary>
        /// Charging always shows the elapsed time since ChargeStart.
        /// </summary>
        private void UpdateCurrentChargingProcess(CurrentChargingDto charging)
        {
            ActiveChargingModel newChargingProcess = new ActiveChargingModel
            {
                ChargingProcessId = charging.ChargingProcessId,
                Header = TalsaliaResources.TapHereToGoToChargingDetails,
                Title = TalsaliaResources.ElapsedParkingTime,
                StartDate = charging.ChargeStart,
                Icon = "clock_black_icon.png",
            };

            newChargingProcess.Update();

            ActiveChargingProcess = newChargingProcess;
            ActiveChargingProcess.StartTimer();
        }

        /// <summary>
        /// Street parking also shows the elapsed time since its start, with no separate title.
        /// </summary>
        private void UpdateCurrentStreetParking(CurrentStreetParkingDto streetParking)
        {
            ActiveStreetParkingModel newStreetParking = new ActiveStreetParkingModel
            {
                StreetParkingId = streetParking.StreetParkingId,
                Header = TalsaliaResources.TapHereToGoToStreetParkingDetails,
                StartDate = streetParking.Start,
                Icon = "clock_black_icon.png",
            };

            newStreetParking.Update();

            ActiveStreetParking = newStreetParking;
            ActiveStreetParking.StartTimer();
        }

        /// <summary>
        /// Rebuilds the pinned passes only when they differ. Two passes on the server and two
        /// shown, with the same ids and icons, keep the list; a changed icon, a missing id or a
        /// different count rebuilds it. HasPinnedPass follows whether the server returned any.
        /// </summary>
        private async Task UpdatePinnedPasses()
        {
            if (string.IsNullOrWhiteSpace(Settings.SessionTicket))
            {
                return;
            }

            if (IsBusy) return;

            try
            {
                IsBusy = true;

                List<PassDto> pinnedPasses = await _passService.GetPinnedPassesAsync(Settings.SessionTicket);

                if (pinnedPasses != null && pinnedPasses.Count > 0)
                {
                    bool shouldReload = false;
                    if (pinnedPasses.Count == PinnedPasses.Count)
                    {
                        foreach (var pinnedPass in pinnedPasses)
                        {
                            var existingPass = PinnedPasses.SingleOrDefault(p => p.PassId == pinnedPass.PassId);
                            if (existingPass != null)
                            {
                                // The shown icon is compared with the server's icon name passed
                                // through ToImageName.
                                if (existingPass.IconFileName != pinnedPass.IconFileName.ToImageName())
                                {
                                    shouldReload = true;
                                    break;
                                }
                            }
                            else
                            {
                                shouldReload = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        shouldReload = true;
                    }

                    if (shouldReload)
                    {
                        // add or update the list items
                        PinnedPasses.Clear();

                        foreach (var pinnedPass in pinnedPasses)
                        {
                            PassRowModel model = new PassRowModel(pinnedPass);
                            PinnedPasses.Add(model);
                        }
                    }

                    HasPinnedPass = true;
                }
                else
                {
                    // A null or empty server list clears the panel.
                    PinnedPasses.Clear();
                    HasPinnedPass = false;
                }
            }
            catch (Exception ex)
            {
                IDictionary<string, string> properties = new Dictionary<string, string>{
                    { "Method", "UpdatePinnedPasses" },
                    { "UserId", Settings.UserId },
                };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Without a ticket the incomplete-registration banner is hidden. Otherwise the hint names
        /// what is missing: both, only phone validation, or only a bank card. The balance, card
        /// expiry and company parking flags are copied too.
        /// </summary>
        private async Task UpdateCompleteRegistration()
        {
            if (string.IsNullOrWhiteSpace(Settings.SessionTicket))
            {
                IsIncompleteRegistration = false;
                return;
            }

            if (IsBusy) return;

            try
            {
                IsBusy = true;

                RegistrationStatusDto registrationStatus = await _profileService.GetRegistrationStatus(Settings.SessionTicket);

                if (!registrationStatus.IsPhoneValidated || !registrationStatus.HasValidOrPendingBankCard)
                {
                    IsIncompleteRegistration = true;

                    if (!registrationStatus.IsPhoneValidated && !registrationStatus.HasValidOrPendingBankCard)
                    {
                        IncompleteRegistartionHint = TalsaliaResources.CompleteRegistrationVerifyPhoneAndAddBankcard;
                    }
                    else
                    {
                        if (!registrationStatus.IsPhoneValidated)
                        {
                            IncompleteRegistartionHint = TalsaliaResources.CompleteRegistrationVerifyPhoneText;
                        }
                        else
                        {
                            IncompleteRegistartionHint = TalsaliaResources.CompleteRegistrationAddBankcardText;
                        }
                    }

                }
                else
                {
                    IsIncompleteRegistration = false;
                }

                IsNegativeBalance = registrationStatus.IsBalanceNegative;
                IsDefaultBankCardExpired = registrationStatus.IsDefaultBankCardExpired;
                IsCompanyReservationEnabled = registrationStatus.IsCompanyParkingEnabled;
            }
            catch (Exception ex)
            {
                IDictionary<string, string> properties = new Dictionary<string, string>{
                    { "Method", "UpdateCompleteRegistration" },
                    { "UserId", Settings.UserId },
                };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Navigates only when the gate call succeeds with at least one gate identification. A
        /// success with none does nothing, and a failure shows the server's localized message.
        /// </summary>
        private async void PassOpenGateAction(PassRowModel selectedPass)
        {
            Analytics.TrackEvent("SearchOnMap.PassOpen", new Dictionary<string, string> { { "PassId", selectedPass?.PassId.ToString() } });

            if (IsBusy) return;

            try
            {
                if (selectedPass != null)
                {
                    IsBusy = true;

                    ShowProgressBar(TalsaliaResources.InProgressMessageOpenPassGate);

                    PassOpenGateResultDto openGateResult = await _passService.OpenGateAsync(Settings.SessionTicket, selectedPass.PassId, null, null);
                    if (openGateResult != null)
                    {
                        if (openGateResult.IsSuccessful && openGateResult.GateIdentifications != null && openGateResult.GateIdentifications.Count > 0)
                        {
                            ViewModelLocator.ResetViewModel<PassOpenGateViewModel>();
                            PassOpenGateViewModel vm = SimpleIoc.Default.GetInstance<PassOpenGateViewModel>();
                            // The target view model's gate list is filled item by item after it
                            // has been reset.
                            vm.PassId = selectedPass.PassId;
                            vm.LotName = selectedPass.ParkingLotName;
                            foreach (var identification in openGateResult.GateIdentifications)
                            {
                                vm.GateIdentificationList.Add(identification);
                            }

                            // Busy is cleared before the push as well as in finally.
                            IsBusy = false;
                            await _navigationService.PushAsync("PassOpenGatePage");
                        }
                        else
                        {
                            if (!openGateResult.IsSuccessful)
                            {
                                await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage(openGateResult.ErrorCode), TalsaliaResources.OpenGateFailedMessageText);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
                HideProgressBar();
            }
        }

        /// <summary>
        /// Opens the sign-up flow with a reset sign-up view model.
        /// </summary>
        private async void GoToRegistrationAction()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                ViewModelLocator.ResetViewModel<SignupViewModel>();
                await _navigationService.PushAsync("SignupStartPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs synchronously: busy state and progress are set and cleared around one message send,
        /// and the subscriber to "CompleteRegistration" does the work.
        /// </summary>
        private void CompleteRegistrationAction()
        {
            Analytics.TrackEvent("SearchOnMap.CompleteRegistration");

            if (IsBusy) return;

            try
            {
                IsBusy = true;
                ShowProgressBar(string.Empty);

                var message = new CompleteRegistrationMessage();
                message.SkipPhoneNumberCheck = false;
                message.SkipBankCardRegistration = false;
                MessagingCenter.Send(message, "CompleteRegistration");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
                HideProgressBar();
            }
        }

        /// <summary>
        /// Paying a debt and validating a bank card both open the payment settings page.
        /// </summary>
        private async void PayOutDebtAction()
        {
            Analytics.TrackEvent("SearchOnMap.PayOutDebt");

            await OpenSettingsPayment();
        }

        private async void ValidateBankCardAction()
        {
            Analytics.TrackEvent("SearchOnMap.ValidateBankCard");

            await OpenSettingsPayment();
        }

        /// <summary>
        /// Loads the payment data first. A null result keeps the user on the map.
        /// </summary>
        private async Task OpenSettingsPayment()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                ProfilePaymentDto payment = await _profileService.GetProfilePaymentAsync(Settings.SessionTicket);
                if (payment != null)
                {
                    ProfilePaymentModel paymentData = new ProfilePaymentModel(payment);

                    ViewModelLocator.ResetViewModel<SettingsPaymentsViewModel>();
                    SettingsPaymentsViewModel vm = SimpleIoc.Default.GetInstance<SettingsPaymentsViewModel>();
                    vm.PaymentData = paymentData;
                    await _navigationService.PushAsync("SettingsPaymentPage");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region Street Parking / Parking Lots

        /// <summary>
        /// Colors the tapped zone even while busy, but changes SelectedZoneCode only when not busy.
        /// A tap on a polygon that is not a zone clears the highlight.
        /// </summary>
        private void ZoneSelectedAction(TKPolygon selectedZone)
        {
            ParkingZonePolygon zone = selectedZone as ParkingZonePolygon;

            ColorZones(zone);

            if (IsBusy)
            {
                return;
            }

            if (zone != null)
            {
                SelectedZoneCode = zone.ParkingZoneCode;
            }
        }

        /// <summary>
        /// A null zone resets every polygon. Otherwise each ParkingZonePolygon with the selected
        /// code is highlighted and all others are reset, so zones made of several polygons light up
        /// together.
        /// </summary>
        private void ColorZones(ParkingZonePolygon selectedZone)
        {
            if (selectedZone == null)
            {
                // clear
                foreach (TKPolygon polygon in CustomPolygons)
                {
                    polygon.Color = _zoneColor;
                    polygon.StrokeWidth = _zoneStrokeWidth;
                    polygon.StrokeColor = _zoneStrokeColor;
                }
            }
            else
            {
                // select
                List<ParkingZonePolygon> zones = CustomPolygons.OfType<ParkingZonePolygon>().ToList();
                foreach (ParkingZonePolygon zone in zones)
                {
                    if (zone.ParkingZoneCode == selectedZone.ParkingZoneCode)
                    {
                        zone.Color = _selectedZoneColor;
                        zone.StrokeWidth = _selectedZoneStrokeWidth;
                        zone.StrokeColor = _selectedZoneStrokeColor;
                    }
                    else
                    {
                        zone.Color = _zoneColor;
                        zone.StrokeWidth = _zoneStrokeWidth;
                        zone.StrokeColor = _zoneStrokeColor;
                    }
                }
            }
        }

        /// <summary>
        /// Runs in this order: flip the mode and icons, drop the selection and nearby zones, remove
        /// lot pins, load zones, zoom. DisplayParkingZonesForSearchCenter clears IsBusy in its own
        /// finally, so ResetZoom runs with busy already off.
        /// </summary>
        private async void SwitchToStreetParkingAction()
        {
            Analytics.TrackEvent("SearchOnMap.SwitchToStreetParking");

            if (IsBusy) return;

            try
            {
                IsBusy = true;

                ShowProgressBar(TalsaliaResources.InProgressMessageSwitchToStreetParking);

                IsStreetParkingMode = true;

                UpdateHeaderIcons();

                SelectedZoneCode = string.Empty;
                NearbyParkingZones.Clear();
                RaisePropertyChanged(() => HasAnyHearbyParkingZones);

                RemoveParkingLotPins();
                await DisplayParkingZonesForSearchCenter();

                ResetZoom();

                // On Android the page-selected message carries a code that encodes the new mode.
                if (Device.RuntimePlatform == Device.Android)
                {
                    MessagingCenter.Send(new PageSelectedMessage { SelectedPageName = "SearchOnMapPage", Code = IsStreetParkingMode ? "SearchOnMapPage_on_street" : "SearchOnMapPage_off_street" }, "PageSelected");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
                HideProgressBar();
            }
        }

        /// <summary>
        /// Mirror of the street switch. The zone selection is not cleared here, and
        /// DisplayParkingLots removes any polygons left over.
        /// </summary>
        private async void SwitchToParkingLotParkingAction()
        {
            Analytics.TrackEvent("SearchOnMap.SwitchToParkingLotParking");

            if (IsBusy) return;

            try
            {
                IsBusy = true;

                ShowProgressBar(TalsaliaResources.InProgressMessageSwitchToLotParking);

                IsStreetParkingMode = false;

                UpdateHeaderIcons();

                RemoveParkingZonePolygons();
                await DisplayParkingLotsForSearchCenter();

                ResetZoom();

                if (Device.RuntimePlatform == Device.Android)
                {
                    MessagingCenter.Send(new PageSelectedMessage { SelectedPageName = "SearchOnMapPage", Code = IsStreetParkingMode ? "SearchOnMapPage_on_street" : "SearchOnMapPage_off_street" }, "PageSelected");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
                HideProgressBar();
            }
        }

        /// <summary>
        /// Starts a company reservation by asking the company service for init data. A null result
        /// keeps the user on the map.
        /// </summary>
        private async void StartCompanyReservationAction()
        {
            Analytics.TrackEvent("SearchOnMap.StartCompanyReservation");

            if (IsBusy) return;

            try
            {
                IsBusy = true;

                CompanyReservationInitDto result = await _companyService.InitReservation(Settings.SessionTicket);
                if (result != null)
                {
                    ViewModelLocator.ResetViewModel<CompanyReservationViewModel>();
                    CompanyReservationViewModel vm = SimpleIoc.Default.GetInstance<CompanyReservationViewModel>();
                    vm.Init(result);

                    // Busy is cleared before the push as well as in finally.
                    IsBusy = false;
                    await _navigationService.PushAsync("CompanyReservationPage");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion Street Parking / Parking Lots

        #endregion Action Methods

        #region Progress Indicator

        /// <summary>
        /// Progress visibility and message are always set together, and HideProgressBar empties the
        /// message.
        /// </summary>
        private void ShowProgressBar(string message)
        {
            IsProgressBarVisible = true;
            InProgressMessage = message;
        }

        private void HideProgressBar()
        {
            IsProgressBarVisible = false;
            InProgressMessage = string.Empty;
        }

        #endregion Progress Indicator

        #region INavigable

        /// <summary>
        /// Runs on each appearance. It recomputes sneak-peek mode, reports the page and mode on
        /// Android, then refreshes activities, passes and registration under the shared semaphore.
        /// </summary>
        public async void Activate()
        {
            IsSneakPeekMode = string.IsNullOrWhiteSpace(Settings.SessionTicket);

            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Send(new PageSelectedMessage { SelectedPageName = "SearchOnMapPage", Code = IsStreetParkingMode ? "SearchOnMapPage_on_street" : "SearchOnMapPage_off_street" }, "PageSelected");
            }

            try
            {
                // Waits if an InitMap or refresh handler is running, so the three refreshes do not
                // interleave with them.
                await _semaphoreSlim.WaitAsync();

                await UpdateCurrentActivities();
                await UpdatePinnedPasses();
                await UpdateCompleteRegistration();
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Stops the countdown timers and drops the models, so the three Has flags turn false while
        /// the page is away.
        /// </summary>
        public void Deactivate()
        {
            ActiveReservation?.StopTimer();
            ActiveReservation = null;

            ActiveChargingProcess?.StopTimer();
            ActiveChargingProcess = null;

            ActiveStreetParking?.StopTimer();
            ActiveStreetParking = null;
        }

        /// <summary>
        /// Unsubscribes both message handlers and releases collections. Several fields are nulled
        /// directly, bypassing Set, so no change notifications are raised for them.
        /// </summary>
        public override void Cleanup()
        {
            MessagingCenter.Unsubscribe<InitMapMessage>(this, "InitMap");
            MessagingCenter.Unsubscribe<RefreshCurrentProcessesMessage>(this, "RefreshCurrentProcesses");

            // TimeFrame is nulled through its field, so bound views are not notified.
            _timeFrame = null;

            ActiveReservation?.StopTimer();
            ActiveReservation = null;

            ActiveChargingProcess?.StopTimer();
            ActiveChargingProcess = null;

            ActiveStreetParking?.StopTimer();
            ActiveStreetParking = null;

            _searchResults = null;
            _requiredServices = null;
            _customPins.Clear();
            _customPins = null;
            _customPolygons.Clear();
            _customPolygons = null;
            _pinnedPasses.Clear();
            _pinnedPasses = null;

            base.Cleanup();
        }
        #endregion INavigable
    }
}
