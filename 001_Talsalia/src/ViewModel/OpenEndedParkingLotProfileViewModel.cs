/*
 * Holds the state of a lot's profile page, which Init fills from a position search result. The
 * same object then feeds the start, charge, pass and bike requests with the chosen car and payer.
 * The actions share one IsBusy flag, which blocks re-entry and disables the bound buttons. The
 * start, charge, bike and pass-purchase actions first make sure a session exists. They then call a
 * service, reset and prepare the next page's view model from the container, and push that page. A
 * parking start's answer leads to an entry gate picker, a drive-in wait, or a started parking
 * shown over the root page. Start errors go through ShowStartFailure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Xamarin.Forms;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    /// <summary>
    /// Profile of a parking lot for open-ended ("instant") parking: prices by hours, opening
    /// hours, services and chargers, the car and who pays. From here the driver starts parking,
    /// parks with a pass held for the lot, starts charging, buys a pass, starts bike parking or
    /// navigates there. Init fills it from the map's position search.
    /// </summary>
    public class OpenEndedParkingLotProfileViewModel : ViewModelBase
    {
        /// <summary>
        /// Injected services, kept for the action methods. _profileService is used only by
        /// OpenSettingsPayment.
        /// </summary>
        readonly INavigationService _navigationService;
        readonly IOpenEndedParkingService _openEndedParkingService;
        readonly IPassService _passService;
        readonly IChargerService _chargerService;
        readonly IProfileService _profileService;
        readonly IDialogService _dialogService;
        readonly IDialer _dialerService;

        bool _isBusy;
        /// <summary>
        /// Set by Init and passed unchanged to StartParkingAsync and to the start gate picker, so
        /// both request the same services.
        /// </summary>
        List<int> _requiredServices;
        AvailableParkingLotDto _parkingLot;
        AvailableParkingPositionDto _parkingPosition;
        Address _parkingLotAddress;
        List<AvailabilityRowDto> _availabilityRows;
        List<OpenEndedPricingRowModel> _pricing;
        string _pricingTypeText;
        float _serviceFee;
        DateTime? _availableUntil;
        /// <summary>
        /// Non-null when the search found a pass the driver holds for this lot.
        /// </summary>
        long? _passId;
        bool _isUtilizationVisible;

        ObservableCollection<Car> _carList;
        Car _currentCar;
        bool _hasCar;

        /// <summary>
        /// Together with _isCostBearedByCompany, this decides the payer sent with each start,
        /// charge or pass purchase.
        /// </summary>
        bool _hasCompany;
        bool _isCostBearedByCompany;
        string _companyName;

        public ICommand StartParkingCommand { get; private set; }
        public ICommand StartPassParkingCommand { get; private set; }
        public ICommand StartChargingCommand { get; private set; }
        public ICommand StartBikeParkingCommand { get; private set; }
        public ICommand BuyPassCommand { get; private set; }
        public ICommand NavigateToLotCommand { get; private set; }
        public ICommand OpenPromoCommand { get; private set; }

        public OpenEndedParkingLotProfileViewModel(
            INavigationService navigationService,
            IOpenEndedParkingService openEndedParkingService,
            IPassService passService,
            IChargerService chargerService,
            IProfileService profileService,
            IDialogService dialogService,
            IDialer dialerService)
        {
            _navigationService = navigationService;
            _openEndedParkingService = openEndedParkingService;
            _passService = passService;
            _chargerService = chargerService;
            _profileService = profileService;
            _dialogService = dialogService;
            _dialerService = dialerService;

            // Empty defaults so bindings read before Init see objects rather than null. Init
            // replaces them all.
            _parkingLot = new AvailableParkingLotDto();
            _parkingLotAddress = new Address();
            _availabilityRows = new List<AvailabilityRowDto>();
            _pricing = new List<OpenEndedPricingRowModel>();
            _requiredServices = new List<int>();
            _carList = new ObservableCollection<Car>();

            // Starting a parking also needs IsStartable, and pass parking needs a pass.
            // OpenPromoCommand has no condition, so it works even while busy.
            StartParkingCommand = new RelayCommand(StartParkingAction, () => !IsBusy && IsStartable);
            StartPassParkingCommand = new RelayCommand(StartPassParkingAction, () => !IsBusy && HasPass);
            StartChargingCommand = new RelayCommand(StartChargingAction, () => !IsBusy);
            StartBikeParkingCommand = new RelayCommand(StartBikeParkingAction, () => !IsBusy);
            BuyPassCommand = new RelayCommand(BuyPassAction, () => !IsBusy);
            NavigateToLotCommand = new RelayCommand(NavigateToLotAction, () => !IsBusy);
            OpenPromoCommand = new RelayCommand(OpenPromoAction);
        }

        #region Properties

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Re-queried only when IsBusy really changes. ParkingPosition and PassId re-query
                // their own commands as well.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    StartParkingCommand.RaiseCanExecuteChangedOnCommand();
                    StartPassParkingCommand.RaiseCanExecuteChangedOnCommand();
                    StartChargingCommand.RaiseCanExecuteChangedOnCommand();
                    StartBikeParkingCommand.RaiseCanExecuteChangedOnCommand();
                    BuyPassCommand.RaiseCanExecuteChangedOnCommand();
                    NavigateToLotCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        /// <summary>
        /// Page title (the page binds this spelling).
        /// </summary>
        public string HeaderTiltle => ParkingLot?.Name;

        /// <summary>
        /// Page subtitle.
        /// </summary>
        public string HeaderCity => ParkingLotAddress?.City;

        /// <summary>
        /// The lot: description, image, rating, promotion, and whether it has gates, chargers,
        /// bike storage, passes on sale or parking for pass holders only.
        /// </summary>
        public AvailableParkingLotDto ParkingLot
        {
            get => _parkingLot;
            private set => Set(() => ParkingLot, ref _parkingLot, value);
        }

        /// <summary>
        /// The free position the search found; null when none is free for the driver.
        /// </summary>
        public AvailableParkingPositionDto ParkingPosition
        {
            get => _parkingPosition;
            private set
            {
                // IsStartable depends on the position, so its binding and the start button are
                // refreshed together.
                if (Set(() => ParkingPosition, ref _parkingPosition, value))
                {
                    RaisePropertyChanged(() => IsStartable);
                    StartParkingCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public Address ParkingLotAddress
        {
            get => _parkingLotAddress;
            private set => Set(() => ParkingLotAddress, ref _parkingLotAddress, value);
        }

        /// <summary>
        /// Opening hours, one row per day (Day, Hours).
        /// </summary>
        public List<AvailabilityRowDto> AvailabilityRows
        {
            get => _availabilityRows;
            private set => Set(() => AvailabilityRows, ref _availabilityRows, value);
        }

        /// <summary>
        /// Rows of the price list (NumberOfHoursText, EstimatedPrice).
        /// </summary>
        public List<OpenEndedPricingRowModel> Pricing
        {
            get => _pricing;
            private set => Set(() => Pricing, ref _pricing, value);
        }

        public string PricingTypeText
        {
            get => _pricingTypeText;
            private set => Set(() => PricingTypeText, ref _pricingTypeText, value);
        }

        /// <summary>
        /// A FreeMins of 0 or less hides the free-minutes line.
        /// </summary>
        public bool HasFreeMins => ParkingLot != null && ParkingLot.FreeMins > 0;

        /// <summary>
        /// The count is inserted into the localized format, for example FreeMins 15 yields the text
        /// with 15. It is null when there are no free minutes.
        /// </summary>
        public string FreeMinsText => HasFreeMins ? string.Format(TalsaliaResources.FirstMinsFreeText, ParkingLot.FreeMins) : null;

        public float ServiceFee
        {
            get => _serviceFee;
            private set
            {
                // HasServiceFee is derived from this value, so it is announced only on a real
                // change.
                if (Set(() => ServiceFee, ref _serviceFee, value))
                {
                    RaisePropertyChanged(() => HasServiceFee);
                }
            }
        }

        /// <summary>
        /// Any fee above 0 shows the fee row.
        /// </summary>
        public bool HasServiceFee => ServiceFee > 0f;

        /// <summary>
        /// The lot's closing time, if it closes before the day ends.
        /// </summary>
        public DateTime? AvailableUntil
        {
            get => _availableUntil;
            private set => Set(() => AvailableUntil, ref _availableUntil, value);
        }

        public List<AvailableService> AvailableServices => ParkingLot?.AvailableServices;

        public List<ParkingLotChargerInfoDto> Chargers => ParkingLot?.Chargers;

        /// <summary>
        /// An empty or missing charger list hides the charger section.
        /// </summary>
        public bool HasChargers => Chargers != null && Chargers.Count > 0;

        public bool IsUtilizationVisible
        {
            get => _isUtilizationVisible;
            private set => Set(() => IsUtilizationVisible, ref _isUtilizationVisible, value);
        }

        /// <summary>
        /// A pass the driver holds for this lot, used by StartPassParkingCommand.
        /// </summary>
        public long? PassId
        {
            get => _passId;
            private set
            {
                // HasPass and the pass-parking button both follow PassId.
                if (Set(() => PassId, ref _passId, value))
                {
                    RaisePropertyChanged(() => HasPass);
                    StartPassParkingCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        /// <summary>
        /// Mirrors the guard in StartPassParkingAction.
        /// </summary>
        public bool HasPass => PassId.HasValue;

        /// <summary>
        /// Parking without a pass needs a free position and a lot that is not for pass holders
        /// only.
        /// </summary>
        public bool IsStartable => ParkingPosition != null && ParkingLot != null && !ParkingLot.IsOnlyWithPass;

        public ObservableCollection<Car> CarList
        {
            get => _carList;
            set => Set(() => CarList, ref _carList, value);
        }

        public Car CurrentCar
        {
            get => _currentCar;
            set
            {
                // CarType reads the selected car, so its text is announced with every selection
                // change.
                if (Set(() => CurrentCar, ref _currentCar, value))
                {
                    RaisePropertyChanged(() => CarType);
                }
            }
        }

        public bool HasCar
        {
            get => _hasCar;
            set => Set(() => HasCar, ref _hasCar, value);
        }

        /// <summary>
        /// With no car selected, the generic car-type text is shown.
        /// </summary>
        public string CarType => _currentCar != null ? _currentCar.CarType.ToDisplayName() : TalsaliaResources.CarType_Car;

        /// <summary>
        /// True when the driver belongs to a company that can pay, which shows the switch.
        /// </summary>
        public bool HasCompany
        {
            get => _hasCompany;
            private set => Set(() => HasCompany, ref _hasCompany, value);
        }

        /// <summary>
        /// Bound to the company payment switch. SelectedPaymentMode reads it at the moment each
        /// action runs.
        /// </summary>
        public bool IsCostBearedByCompany
        {
            get => _isCostBearedByCompany;
            set => Set(() => IsCostBearedByCompany, ref _isCostBearedByCompany, value);
        }

        public string CompanyName
        {
            get => _companyName;
            set
            {
                if (Set(() => CompanyName, ref _companyName, value))
                {
                    // The label embeds the company name, so it changes with it.
                    RaisePropertyChanged(() => UseCompanyCreditLabelText);
                }
            }
        }

        /// <summary>
        /// The name is inserted into the localized label, then uppercased with invariant rules. A
        /// null name is formatted as an empty string.
        /// </summary>
        public string UseCompanyCreditLabelText => string.Format(TalsaliaResources.ProfilePaymentCompanyCreditLabel, CompanyName).ToUpperInvariant();

        /// <summary>
        /// The switch off means paying by bank card.
        /// </summary>
        PaymentMode SelectedPaymentMode => IsCostBearedByCompany ? PaymentMode.COMPANY : PaymentMode.BANK_CARD;

        #endregion

        /// <summary>
        /// Takes the position search result. The required services (e.g. a charger) are kept
        /// for the start, which asks for the same services.
        /// </summary>
        public void Init(OpenEndedParkingPositionSearchResultDto searchResult, List<int> requiredServices)
        {
            // A null result is rejected before any state changes, so an earlier profile stays
            // intact.
            if (searchResult == null)
            {
                throw new ArgumentNullException(nameof(searchResult), "SearchResult should not be null!");
            }

            // A missing list is replaced by an empty one, so start requests never receive null.
            _requiredServices = requiredServices ?? new List<int>();

            // A missing lot becomes an empty DTO, so getters that dereference ParkingLot keep
            // working.
            ParkingLot = searchResult.ParkingLotInformation ?? new AvailableParkingLotDto();
            // ParkingLotAddress is never null after this line, which NavigateToLotAction relies
            // on.
            ParkingLotAddress = ParkingLot.Address != null ? new Address(ParkingLot.Address) : new Address();
            ParkingPosition = searchResult.ParkingPositionInformation;
            AvailabilityRows = searchResult.AvailabilityRows ?? new List<AvailabilityRowDto>();
            Pricing = (searchResult.Pricing ?? new List<OpenEndedPricingRowDto>())
                .Select(p => new OpenEndedPricingRowModel(p))
                .ToList();
            PricingTypeText = searchResult.PricingType.ToDisplayName();
            ServiceFee = searchResult.ServiceFee;
            AvailableUntil = searchResult.AvailableUntil;
            PassId = searchResult.PassId;
            IsUtilizationVisible = searchResult.IsUtilizationVisible;

            // These properties have no backing field, so they are announced by hand once the
            // fields they read are set.
            RaisePropertyChanged(() => HeaderTiltle);
            RaisePropertyChanged(() => HeaderCity);
            RaisePropertyChanged(() => AvailableServices);
            RaisePropertyChanged(() => Chargers);
            RaisePropertyChanged(() => HasChargers);
            RaisePropertyChanged(() => HasFreeMins);
            RaisePropertyChanged(() => FreeMinsText);
            RaisePropertyChanged(() => IsStartable);

            // The same collection instance is cleared and refilled, so bound views keep their
            // reference.
            CarList.Clear();
            if (searchResult.AvailableCars != null && searchResult.AvailableCars.Count > 0)
            {
                foreach (var car in searchResult.AvailableCars)
                {
                    CarList.Add(new Car(car));
                }

                // The car the server suggests, else the first one.
                CurrentCar = CarList.FirstOrDefault(c => c.CarId == searchResult.SelectedCarId) ?? CarList.First();
                // Set after CurrentCar, so a view bound to HasCar finds a selected car.
                HasCar = true;
            }
            else
            {
                // With no cars, requests are sent with a null car id.
                CurrentCar = null;
                HasCar = false;
            }

            // Presence of a company shows the switch. The payment mode the server reports sets its
            // initial position.
            CompanyName = searchResult.Company?.Name;
            HasCompany = searchResult.Company != null;
            IsCostBearedByCompany = searchResult.PaymentMode == PaymentMode.COMPANY;
        }

        #region Actions

        /// <summary>
        /// Starts parking on the free position. The server answers with the entry gates to pick
        /// from, with a wait for the car to drive in, or with a parking already started.
        /// </summary>
        async void StartParkingAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedParkingLotProfileStartParking, new Dictionary<string, string>
            {
                { "ParkingLotId", ParkingLot?.ParkingLotId.ToString() },
                { "CarId", CurrentCar?.CarId.ToString() }
            });

            // Re-checked here because the async void method can be reached while CanExecute is
            // stale.
            if (IsBusy || !IsStartable)
                return;

            try
            {
                IsBusy = true;

                // A failed login returns inside the try, so the finally still clears IsBusy.
                if (!await IsLoggedInAsync())
                    return;

                // Captured before the awaits, so later changes to the car or the payer switch
                // cannot alter this request or the follow-up pages.
                var positionId = ParkingPosition.ParkingPositionId;
                var carId = CurrentCar?.CarId;
                var paymentMode = SelectedPaymentMode;

                ParkingStartResultDto result = await _openEndedParkingService.StartParkingAsync(
                    Settings.SessionTicket,
                    positionId,
                    carId,
                    paymentMode,
                    null,
                    _requiredServices);

                // Cleared before dialogs, because OpenSettingsPayment does nothing while busy.
                IsBusy = false;

                // No answer is shown as an unknown error, with the app's own support number.
                if (result == null)
                {
                    await OfferCallToSupport(ServerErrorMessages.GetLocalizedMessage("error_unknown"), null);
                }
                else if (!result.IsSuccessful)
                {
                    await ShowStartFailure(result);
                }
                else if (result.GateIdentifications != null && result.GateIdentifications.Count > 0)
                {
                    // The gate picker gets the same position, car, payer and services, so the
                    // start it completes matches this request.
                    ViewModelLocator.ResetViewModel<StartParkingPickGateViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<StartParkingPickGateViewModel>();
                    vm.InitOpenEnded(positionId, carId, paymentMode, result.GateIdentifications, _requiredServices);

                    await _navigationService.PushAsync("StartParkingPickGatePage");
                }
                else if (result.IsAsync)
                {
                    ViewModelLocator.ResetViewModel<WaitingToDriveThroughGateViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<WaitingToDriveThroughGateViewModel>();
                    vm.PositionId = positionId;
                    // IsStartParking true with IsPassParking false marks an ordinary start that
                    // waits for the drive-in.
                    vm.IsStartParking = true;
                    vm.IsPassParking = false;

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Task.Delay(100);
                    }
                    await _navigationService.PushAsync("WaitingToDriveThroughGatePage");
                }
                else
                {
                    // The server started the parking at once, and PositionInfoViewModel is given
                    // the full answer.
                    ViewModelLocator.ResetViewModel<PositionInfoViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<PositionInfoViewModel>();
                    vm.Init(result);

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Task.Delay(100);
                    }

                    // The position info opens modally, then the stack below is popped to root, and
                    // the map refreshes its pins or zones.
                    await _navigationService.PushModalAndWrapAsync("PositionInfoPage");
                    await _navigationService.PopToRootAsync();

                    MessagingCenter.Send(new InitMapMessage { RefreshPinsOrZones = true }, "InitMap");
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

        /// <summary>
        /// Enters with the pass the driver holds for this lot, as from a pinned pass on the map.
        /// </summary>
        async void StartPassParkingAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedParkingLotProfileStartPassParking, new Dictionary<string, string>
            {
                { "PassId", PassId?.ToString() }
            });

            // Guards re-entry and a missing pass. PassId.Value below depends on this check.
            if (IsBusy || !PassId.HasValue)
                return;

            try
            {
                IsBusy = true;

                var passId = PassId.Value;
                var carId = CurrentCar?.CarId;

                // Opens the gate with the pass and the selected car. The car may be null when the
                // driver has none.
                PassOpenGateResultDto result = await _passService.OpenGateAsync(Settings.SessionTicket, passId, carId, null);

                // Any failure gets an error dialog with an OK button. A null answer is shown as
                // "error_unknown".
                if (result == null || !result.IsSuccessful)
                {
                    await _dialogService.ShowError(
                        ServerErrorMessages.GetLocalizedMessage(result?.ErrorCode ?? "error_unknown"),
                        TalsaliaResources.StartParkingWithPassFailedMessageText,
                        "OK",
                        () => { });
                }
                else if (result.GateIdentifications != null && result.GateIdentifications.Count > 0)
                {
                    ViewModelLocator.ResetViewModel<PassOpenGateViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<PassOpenGateViewModel>();
                    vm.PassId = passId;
                    vm.SelectedCarId = carId;
                    // The lot name is passed so the gate page can show it.
                    vm.LotName = ParkingLot.Name;
                    foreach (var identification in result.GateIdentifications)
                    {
                        vm.GateIdentificationList.Add(identification);
                    }

                    // Cleared before each push or delay. The finally block clears it again once
                    // the awaits finish.
                    IsBusy = false;
                    await _navigationService.PushAsync("PassOpenGatePage");
                }
                else if (result.IsAsync)
                {
                    ViewModelLocator.ResetViewModel<WaitingToDriveThroughGateViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<WaitingToDriveThroughGateViewModel>();
                    vm.PassId = passId;
                    vm.IsStartParking = true;
                    // Both flags true mark a start made with a pass.
                    vm.IsPassParking = true;

                    IsBusy = false;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Task.Delay(100);
                    }
                    await _navigationService.PushAsync("WaitingToDriveThroughGatePage");
                }
                else
                {
                    ViewModelLocator.ResetViewModel<PositionInfoViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<PositionInfoViewModel>();
                    // The pass answer itself goes to the position info page, as with an immediate
                    // ordinary start.
                    vm.Init(result);

                    IsBusy = false;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Task.Delay(100);
                    }

                    await _navigationService.PushModalAndWrapAsync("PositionInfoPage");
                    await _navigationService.PopToRootAsync();

                    MessagingCenter.Send(new InitMapMessage { RefreshPinsOrZones = true }, "InitMap");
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

        /// <summary>
        /// Lists the lot's chargers to pick one to charge at, with the chosen car and payer.
        /// </summary>
        async void StartChargingAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedParkingLotProfileStartCharging, new Dictionary<string, string>
            {
                { "ParkingLotId", ParkingLot?.ParkingLotId.ToString() }
            });

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                if (!await IsLoggedInAsync())
                    return;

                // Chargers are fetched for this lot on each tap, not taken from the profile's
                // Chargers list.
                ChargerListResultDto result = await _chargerService.GetChargers(Settings.SessionTicket, ParkingLot.ParkingLotId);

                // An empty charger list still opens the picker. Only a null list, a failure or no
                // answer shows the error.
                if (result != null && result.IsSuccessful && result.Chargers != null)
                {
                    ViewModelLocator.ResetViewModel<PickChargerViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<PickChargerViewModel>();
                    // The picker receives the car and payer chosen at this moment.
                    vm.Init(result, CurrentCar?.CarId, SelectedPaymentMode);

                    IsBusy = false;
                    await _navigationService.PushAsync("PickChargerPage");
                }
                else
                {
                    await _dialogService.ShowMessage(
                        ServerErrorMessages.GetLocalizedMessage(result?.ErrorCode ?? "error_unknown"),
                        TalsaliaResources.StartChargingFailedMessageText);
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

        /// <summary>
        /// Bike storage: the slot id is entered on the next page, which starts the parking.
        /// </summary>
        async void StartBikeParkingAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedParkingLotProfileStartBikeParking, new Dictionary<string, string>
            {
                { "ParkingLotId", ParkingLot?.ParkingLotId.ToString() }
            });

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                if (!await IsLoggedInAsync())
                    return;

                ViewModelLocator.ResetViewModel<BikeParkingEnterSlotIdViewModel>();
                var vm = SimpleIoc.Default.GetInstance<BikeParkingEnterSlotIdViewModel>();
                // The bike start takes only the lot and the company flag as a bool, not the
                // selected car.
                vm.InitStart(ParkingLot.ParkingLotId, IsCostBearedByCompany);

                IsBusy = false;
                await _navigationService.PushAsync("BikeParkingEnterSlotIdPage");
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

        async void BuyPassAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedParkingLotProfileBuyPass, new Dictionary<string, string>
            {
                { "ParkingLotId", ParkingLot?.ParkingLotId.ToString() }
            });

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                if (!await IsLoggedInAsync())
                    return;

                // A null list is treated as failure. An empty list still opens the purchase page.
                List<AvailablePassDto> passes = await _passService.GetAvailablePasses(Settings.SessionTicket, ParkingLot.ParkingLotId);
                if (passes != null)
                {
                    ViewModelLocator.ResetViewModel<PassPurchaseViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<PassPurchaseViewModel>();
                    // The company name goes along with the payer, so the purchase page can label
                    // the company option.
                    vm.Init(ParkingLot.Name, passes, SelectedPaymentMode, CompanyName);

                    IsBusy = false;
                    await _navigationService.PushAsync("PassPurchasePage");
                }
                else
                {
                    await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage("error_unknown"), TalsaliaResources.PurchasePassFailedMessageText);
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

        async void NavigateToLotAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedParkingLotProfileNavigate);

            if (IsBusy)
                return;

            try
            {
                // No null check is needed here, because ParkingLotAddress is set to a non-null
                // value in the constructor and in Init.
                if (ParkingLotAddress.HasGeoLocation)
                {
                    IsBusy = true;

                    var addressString = $"{ParkingLot.Name} ({ParkingLotAddress.AddressLine})";
                    await CrossExternalMaps.Current.NavigateTo(
                        addressString,
                        ParkingLotAddress.GeoLat.Value,
                        ParkingLotAddress.GeoLng.Value,
                        NavigationType.Default);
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

        /// <summary>
        /// Synchronous and not guarded by IsBusy.
        /// </summary>
        void OpenPromoAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedParkingLotProfileOpenPromo, new Dictionary<string, string>
            {
                { "Url", ParkingLot?.PromoLink }
            });

            try
            {
                // A null, empty or whitespace-only link opens nothing.
                if (!string.IsNullOrWhiteSpace(ParkingLot?.PromoLink))
                {
                    BrowserHelper.OpenBrowser(ParkingLot.PromoLink);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// One automatic login is tried for a lapsed session. A driver browsing without an account
        /// is asked to register first.
        /// </summary>
        async Task<bool> IsLoggedInAsync()
        {
            // Only when the current session check fails is one automatic login attempted.
            var isLoggedIn = await App.IsLoggedInAsync();
            if (!isLoggedIn)
                isLoggedIn = await App.AutoLoginAsync();

            if (!isLoggedIn)
            {
                // The register prompt appears only when both checks fail. The caller then returns
                // and its finally clears IsBusy.
                await _dialogService.ShowError(
                    TalsaliaResources.PleaseRegisterFirstMessage,
                    TalsaliaResources.LoginNeeded,
                    "OK",
                    () => { });
            }

            return isLoggedIn;
        }

        /// <summary>
        /// Debt and bank card errors offer the payment settings. A car still on the gate loop or
        /// a position taken meanwhile can only be closed; other errors offer a call to support.
        /// </summary>
        async Task ShowStartFailure(ParkingStartResultDto result)
        {
            // Every failure dialog shares the reservation-failed title, including the support
            // dialog.
            var title = TalsaliaResources.OpenEndedReservationFailedMessageText;

            switch (result.ErrorCode)
            {
                case "error_balance_negative":
                    // The localized error is followed by the pay-debt question. YES runs
                    // OpenSettingsPayment from the dialog's callback, after the dialog closes.
                    await _dialogService.ShowMessage(
                        $"{ServerErrorMessages.GetLocalizedMessage(result.ErrorCode)} {TalsaliaResources.WouldYouLikeToPayOutYourDebtText}",
                        title,
                        TalsaliaResources.YesText.ToUpperInvariant(),
                        TalsaliaResources.NoText.ToUpperInvariant(),
                        async c =>
                        {
                            if (c)
                            {
                                await OpenSettingsPayment();
                            }
                        });
                    break;

                // An expired card and a missing card are handled the same way: an offer to add a
                // new card, leading to payment settings.
                case "error_bankcard_expired":
                case "error_no_bankcard":
                    await _dialogService.ShowMessage(
                        $"{ServerErrorMessages.GetLocalizedMessage(result.ErrorCode)} {TalsaliaResources.WouldYouLikeToAddANewBankCardText}",
                        title,
                        TalsaliaResources.YesText.ToUpperInvariant(),
                        TalsaliaResources.NoText.ToUpperInvariant(),
                        async c =>
                        {
                            if (c)
                            {
                                await OpenSettingsPayment();
                            }
                        });
                    break;

                // These two errors get a close-only dialog with no call or settings offer.
                case "error_open_gate_loop":
                case "error_position_unavailable":
                    await _dialogService.ShowError(
                        ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                        title,
                        TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                        () => { });
                    break;

                // Every other code, including an unknown or null one, offers a call. The company
                // number is preferred when the answer has one.
                default:
                    await OfferCallToSupport(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), result.CompanyCustomerSupportPhone);
                    break;
            }
        }

        /// <summary>
        /// Shows the error with a call button; the company's support number wins over the app's.
        /// </summary>
        async Task OfferCallToSupport(string message, string companyPhone)
        {
            var confirmed = await _dialogService.ShowMessage(
                message,
                TalsaliaResources.OpenEndedReservationFailedMessageText,
                TalsaliaResources.HelpOptionCallAsButtonText,
                TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                c => { });

            // A true result means the call button was pressed. Dialing errors are logged, not
            // shown.
            if (confirmed)
            {
                try
                {
                    _dialerService.Dial(!string.IsNullOrEmpty(companyPhone) ? companyPhone : Settings.CustomerServicePhoneNumber);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        async Task OpenSettingsPayment()
        {
            // Has its own busy guard, and sets IsBusy while loading the payment profile and
            // pushing its page.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                var payment = await _profileService.GetProfilePaymentAsync(Settings.SessionTicket);
                // A null profile shows nothing, and the driver stays on the lot profile.
                if (payment != null)
                {
                    var model = new ProfilePaymentModel(payment);

                    ViewModelLocator.ResetViewModel<SettingsPaymentsViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<SettingsPaymentsViewModel>();
                    // The settings page receives a model built from the fetched profile before it
                    // is pushed.
                    vm.PaymentData = model;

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

        #endregion
    }
}
