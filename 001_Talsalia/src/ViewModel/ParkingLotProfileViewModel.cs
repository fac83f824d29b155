/*
 * Init copies a position search result and a time frame into bindable properties and formats the
 * start and end texts from that frame. Each of the three commands runs only while IsBusy is false,
 * and IsBusy's setter asks the commands to re-check that condition. ReserveAction checks the
 * login, asks for confirmation, then books the position for the stored frame with the chosen
 * reminder. On success it pops to the map root and sends an InitMap message; on failure it passes
 * the error code to ShowFailure, which can open the payment settings through OpenSettingsPayment.
 * BuyPassAction fetches the lot's passes and hands them to a fresh PassPurchaseViewModel, and
 * NavigateToLotAction opens an external map at the lot's coordinates.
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
    /// Profile of a parking lot for a fixed time frame: the lot, the free position found for the
    /// frame and its price. From here the driver books the position, with an optional reminder,
    /// buys a pass for the lot or navigates there. Init fills it from the map's position search.
    /// </summary>
    public class ParkingLotProfileViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly IParkingService _parkingService;
        readonly IPassService _passService;
        readonly IProfileService _profileService;
        readonly IDialogService _dialogService;

        bool _isBusy;
        /// <summary>
        /// Set only by Init; ReserveAction sends its StartDate and duration, so the booking uses
        /// the same frame the shown start and end texts were computed from.
        /// </summary>
        ParkingTimeFrame _timeFrame;
        AvailableParkingLotDto _parkingLot;
        AvailableParkingPositionDto _parkingPosition;
        Address _parkingLotAddress;
        List<AvailabilityRowDto> _availabilityRows;
        string _licensePlate;
        float _serviceFee;
        bool _isUtilizationVisible;

        string _startDateText;
        string _startTimeText;
        string _endDateText;
        string _endTimeText;

        ObservableCollection<AlertMeOption> _availableAlertMeOptions;
        AlertMeOption _selectedAlertMeOption;

        public ICommand ReserveCommand { get; private set; }
        public ICommand BuyPassCommand { get; private set; }
        public ICommand NavigateToLotCommand { get; private set; }

        public ParkingLotProfileViewModel(
            INavigationService navigationService,
            IParkingService parkingService,
            IPassService passService,
            IProfileService profileService,
            IDialogService dialogService)
        {
            _navigationService = navigationService;
            _parkingService = parkingService;
            _passService = passService;
            _profileService = profileService;
            _dialogService = dialogService;

            // Empty placeholders before Init; NavigateToLotAction reads
            // ParkingLotAddress.HasGeoLocation and BuyPassAction reads ParkingLot.ParkingLotId
            // without null checks.
            _parkingLot = new AvailableParkingLotDto();
            _parkingLotAddress = new Address();
            _availabilityRows = new List<AvailabilityRowDto>();

            // Minutes before the planned start; 0 means no reminder and is sent as null.
            AvailableAlertMeOptions = new ObservableCollection<AlertMeOption>()
            {
                new AlertMeOption(0, TalsaliaResources.AlertMeNoNeed),
                new AlertMeOption(30, string.Format(TalsaliaResources.AlertMeCustom, 30)),
                new AlertMeOption(60, string.Format(TalsaliaResources.AlertMeCustom, 60)),
                new AlertMeOption(90, string.Format(TalsaliaResources.AlertMeCustom, 90))
            };
            // The first option is the value 0 one, so a new instance starts with no reminder.
            SelectedAlertMeOption = AvailableAlertMeOptions.FirstOrDefault();

            // Reserve also needs a position, because the search may find none; these conditions
            // are re-evaluated only when the IsBusy and ParkingPosition setters raise
            // CanExecuteChanged.
            ReserveCommand = new RelayCommand(ReserveAction, () => !IsBusy && ParkingPosition != null);
            BuyPassCommand = new RelayCommand(BuyPassAction, () => !IsBusy);
            NavigateToLotCommand = new RelayCommand(NavigateToLotAction, () => !IsBusy);
        }

        #region Properties

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value really changed, so the commands are
                // re-queried only on a real busy transition.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    ReserveCommand.RaiseCanExecuteChangedOnCommand();
                    BuyPassCommand.RaiseCanExecuteChangedOnCommand();
                    NavigateToLotCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        /// <summary>
        /// The lot: name, description, image, rating, services, chargers, promotion and whether
        /// passes are sold or parking is for pass holders only.
        /// </summary>
        public AvailableParkingLotDto ParkingLot
        {
            get => _parkingLot;
            private set => Set(() => ParkingLot, ref _parkingLot, value);
        }

        /// <summary>
        /// The position the search found free for the whole time frame, with its estimated price.
        /// </summary>
        public AvailableParkingPositionDto ParkingPosition
        {
            get => _parkingPosition;
            private set
            {
                // EstimatedPriceText and PricingTypeText are computed from the position and have
                // no setters, so their change notifications are raised here.
                if (Set(() => ParkingPosition, ref _parkingPosition, value))
                {
                    RaisePropertyChanged(() => EstimatedPriceText);
                    RaisePropertyChanged(() => PricingTypeText);
                    ReserveCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public Address ParkingLotAddress
        {
            get => _parkingLotAddress;
            private set => Set(() => ParkingLotAddress, ref _parkingLotAddress, value);
        }

        /// <summary>
        /// Page title, the same member the open-ended lot profile page binds.
        /// </summary>
        public string HeaderTiltle => ParkingLot?.Name;

        public string HeaderCity => ParkingLotAddress?.City;

        /// <summary>
        /// Opening hours, one row per day (Day, Hours).
        /// </summary>
        public List<AvailabilityRowDto> AvailabilityRows
        {
            get => _availabilityRows;
            private set => Set(() => AvailabilityRows, ref _availabilityRows, value);
        }

        public List<AvailableService> AvailableServices => ParkingLot?.AvailableServices;

        public string EstimatedPriceText
        {
            get
            {
                // A null position or a null price gives null text. Example: 1234.6 formats as
                // "1,235 Ft" under an English culture because N0 rounds and groups digits; 0 or a
                // negative price shows the still-free text.
                var price = ParkingPosition?.EstimatedPrice;
                if (!price.HasValue)
                    return null;

                return price.Value > 0f ? $"{price.Value:N0} Ft" : TalsaliaResources.IsStillFree;
            }
        }

        public string PricingTypeText => ParkingPosition?.PricingType.ToDisplayName();

        public float ServiceFee
        {
            get => _serviceFee;
            private set
            {
                // HasServiceFee depends on ServiceFee alone, so it is notified only when the fee
                // changes.
                if (Set(() => ServiceFee, ref _serviceFee, value))
                {
                    RaisePropertyChanged(() => HasServiceFee);
                }
            }
        }

        public bool HasServiceFee => ServiceFee > 0f;

        /// <summary>
        /// The plate of the car the booking would be made for.
        /// </summary>
        public string LicensePlate
        {
            get => _licensePlate;
            private set => Set(() => LicensePlate, ref _licensePlate, value);
        }

        public bool IsUtilizationVisible
        {
            get => _isUtilizationVisible;
            private set => Set(() => IsUtilizationVisible, ref _isUtilizationVisible, value);
        }

        public string StartDateText
        {
            get => _startDateText;
            set => Set(() => StartDateText, ref _startDateText, value);
        }

        public string StartTimeText
        {
            get => _startTimeText;
            set => Set(() => StartTimeText, ref _startTimeText, value);
        }

        public string EndDateText
        {
            get => _endDateText;
            set => Set(() => EndDateText, ref _endDateText, value);
        }

        public string EndTimeText
        {
            get => _endTimeText;
            set => Set(() => EndTimeText, ref _endTimeText, value);
        }

        public ObservableCollection<AlertMeOption> AvailableAlertMeOptions
        {
            get => _availableAlertMeOptions;
            set => Set(() => AvailableAlertMeOptions, ref _availableAlertMeOptions, value);
        }

        public AlertMeOption SelectedAlertMeOption
        {
            get => _selectedAlertMeOption;
            set => Set(() => SelectedAlertMeOption, ref _selectedAlertMeOption, value);
        }

        #endregion

        /// <summary>
        /// Takes the position search result for the time frame, which the booking then uses. The
        /// required services only shaped the search, as the booking call takes none.
        /// </summary>
        public void Init(ParkingPositionSearchResultDto searchResult, ParkingTimeFrame timeFrame, List<int> requiredServices)
        {
            // Both arguments are required: the result fills every shown value and the time frame
            // is needed later by the booking call.
            if (searchResult == null)
            {
                throw new ArgumentNullException(nameof(searchResult), "SearchResult should not be null!");
            }

            if (timeFrame == null)
            {
                throw new ArgumentNullException(nameof(timeFrame), "TimeFrame should not be null!");
            }

            _timeFrame = timeFrame;

            // A missing lot falls back to an empty DTO, so the Name and ParkingLotId reads in the
            // actions do not throw; the DTO address is wrapped in a new Address model, or an empty
            // one if absent.
            ParkingLot = searchResult.ParkingLotInformation ?? new AvailableParkingLotDto();
            ParkingLotAddress = ParkingLot.Address != null ? new Address(ParkingLot.Address) : new Address();
            // May be null when no position was found, which keeps ReserveCommand disabled through
            // its CanExecute.
            ParkingPosition = searchResult.ParkingPositionInformation;
            AvailabilityRows = searchResult.AvailabilityRows ?? new List<AvailabilityRowDto>();
            LicensePlate = searchResult.LicensePlate;
            ServiceFee = searchResult.ServiceFee;
            IsUtilizationVisible = searchResult.IsUtilizationVisible;

            // These three are computed from ParkingLot and ParkingLotAddress, so bindings are told
            // to re-read them once both are set.
            RaisePropertyChanged(() => HeaderTiltle);
            RaisePropertyChanged(() => HeaderCity);
            RaisePropertyChanged(() => AvailableServices);

            // No start date means the booking starts now.
            var start = _timeFrame.StartDate ?? DateTime.Now;
            // The end is start plus the frame's duration. Example: StartDate null at 14:10 with a
            // 90-minute duration gives start 14:10 and end 15:40.
            var end = start.AddMinutes(_timeFrame.GetDurationMins());
            StartDateText = DateToCustomStringConverter.DateTimeToDateString(start, true);
            StartTimeText = DateToCustomStringConverter.DateTimeToTimeString(start);
            EndDateText = DateToCustomStringConverter.DateTimeToDateString(end, true);
            EndTimeText = DateToCustomStringConverter.DateTimeToTimeString(end);

            // Init can run again on the same instance, so a reminder picked earlier is reset to
            // the no-reminder option.
            SelectedAlertMeOption = AvailableAlertMeOptions.FirstOrDefault();
        }

        #region Actions

        async void ReserveAction()
        {
            // Tracked before the busy check, so ignored taps are logged too; a null lot or
            // position gives a null value.
            Analytics.TrackEvent("ParkingLotProfile.Reserve", new Dictionary<string, string>
            {
                { "ParkingLotId", ParkingLot?.ParkingLotId.ToString() },
                { "ParkingPositionId", ParkingPosition?.ParkingPositionId.ToString() }
            });

            // The action repeats the command's CanExecute condition itself before doing any work.
            if (IsBusy || ParkingPosition == null)
                return;

            try
            {
                IsBusy = true;

                // A return inside the try still runs the finally block, so IsBusy is cleared on
                // every exit path.
                if (!await IsLoggedInAsync())
                    return;

                var confirmed = await _dialogService.ShowMessage(
                    TalsaliaResources.BookingConfirmationText,
                    TalsaliaResources.ConfirmationText,
                    TalsaliaResources.BookButtonText.ToUpperInvariant(),
                    TalsaliaResources.CancelButtonText.ToUpperInvariant(),
                    c => { });

                if (!confirmed)
                    return;

                // Example: the 60 option sends 60; the 0 option or no selection sends null,
                // meaning no reminder.
                int? alertBeforeMins = null;
                if (SelectedAlertMeOption != null && SelectedAlertMeOption.Value != 0)
                {
                    alertBeforeMins = SelectedAlertMeOption.Value;
                }

                // StartDate is passed as stored, so a null start is sent as null while the shown
                // times were based on the moment Init ran.
                ReservationResultDto result = await _parkingService.ReservePositionAsync(
                    Settings.SessionTicket,
                    ParkingPosition.ParkingPositionId,
                    _timeFrame.StartDate,
                    _timeFrame.GetDurationMins(),
                    alertBeforeMins);

                // Cleared before any dialog, because OpenSettingsPayment does nothing while busy.
                IsBusy = false;

                if (result != null && result.IsSuccessful)
                {
                    await _dialogService.ShowMessage(TalsaliaResources.ReservationSuccessfulMesssageText, TalsaliaResources.InformationText);

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Task.Delay(100);
                    }

                    // The map shows the new booking among the current activities.
                    await _navigationService.PopToRootAsync();
                    // Sent after the pop to root; a receiver must subscribe with the
                    // InitMapMessage type and the "InitMap" key to get it.
                    MessagingCenter.Send(new InitMapMessage
                    {
                        RefreshPinsOrZones = true,
                        RefreshActivities = true
                    }, "InitMap");
                }
                else
                {
                    // A null result is reported as error_unknown, which falls to ShowFailure's
                    // default branch with a plain error dialog.
                    await ShowFailure(result?.ErrorCode ?? "error_unknown", TalsaliaResources.ReservationFailedMessageText);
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

        async void BuyPassAction()
        {
            Analytics.TrackEvent("ParkingLotProfile.BuyPass", new Dictionary<string, string>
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

                // A null list shows a generic error; an empty but non-null list still opens the
                // purchase page.
                List<AvailablePassDto> passes = await _passService.GetAvailablePasses(Settings.SessionTicket, ParkingLot.ParkingLotId);
                if (passes != null)
                {
                    // A fixed-time search carries no company, so the driver pays for the pass.
                    ViewModelLocator.ResetViewModel<PassPurchaseViewModel>();
                    // ResetViewModel before GetInstance yields a fresh instance, and Init runs
                    // before the push so the page binds already filled data.
                    var vm = SimpleIoc.Default.GetInstance<PassPurchaseViewModel>();
                    vm.Init(ParkingLot.Name, passes, PaymentMode.BANK_CARD, null);

                    // Cleared before the push; the finally block clears it again whatever the
                    // outcome.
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
            Analytics.TrackEvent("ParkingLotProfile.Navigate");

            if (IsBusy)
                return;

            try
            {
                // Without a geolocation the tap does nothing and shows no message; GeoLat and
                // GeoLng are read with .Value only inside this branch.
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

        #endregion

        #region Private methods

        /// <summary>
        /// One automatic login is tried for a lapsed session. A driver browsing without an account
        /// is asked to register first.
        /// </summary>
        async Task<bool> IsLoggedInAsync()
        {
            // A failed check triggers one automatic login attempt, and only its result decides.
            var isLoggedIn = await App.IsLoggedInAsync();
            if (!isLoggedIn)
                isLoggedIn = await App.AutoLoginAsync();

            // On failure the dialog is shown and false is returned; both callers then return, and
            // their finally blocks clear IsBusy.
            if (!isLoggedIn)
            {
                await _dialogService.ShowError(
                    TalsaliaResources.PleaseRegisterFirstMessage,
                    TalsaliaResources.LoginNeeded,
                    "OK",
                    () => { });
            }

            return isLoggedIn;
        }

        /// <summary>
        /// Debt and bank card errors offer the payment settings; any other error is only shown.
        /// </summary>
        async Task ShowFailure(string errorCode, string title)
        {
            // The error code decides the dialog: two groups offer a jump to payment settings, any
            // other code shows a plain error.
            switch (errorCode)
            {
                case "error_balance_negative":
                    await _dialogService.ShowMessage(
                        $"{ServerErrorMessages.GetLocalizedMessage(errorCode)} {TalsaliaResources.WouldYouLikeToPayOutYourDebtText}",
                        title,
                        TalsaliaResources.YesText.ToUpperInvariant(),
                        TalsaliaResources.NoText.ToUpperInvariant(),
                        async c =>
                        {
                            // Only a yes answer opens the payment settings; no does nothing
                            // further.
                            if (c)
                            {
                                await OpenSettingsPayment();
                            }
                        });
                    break;

                case "error_bankcard_expired":
                case "error_no_bankcard":
                    await _dialogService.ShowMessage(
                        $"{ServerErrorMessages.GetLocalizedMessage(errorCode)} {TalsaliaResources.WouldYouLikeToAddANewBankCardText}",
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

                default:
                    await _dialogService.ShowError(ServerErrorMessages.GetLocalizedMessage(errorCode), title, "OK", () => { });
                    break;
            }
        }

        async Task OpenSettingsPayment()
        {
            // ShowFailure is reached from ReserveAction after it cleared IsBusy, so this guard
            // passes there; it stops a second opening while one is loading.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // A null payment profile ends the method silently, with no page pushed and no
                // message.
                var payment = await _profileService.GetProfilePaymentAsync(Settings.SessionTicket);
                if (payment != null)
                {
                    // The DTO is wrapped in a model and given to a freshly reset
                    // SettingsPaymentsViewModel before its page is pushed, so the page opens with
                    // data.
                    var model = new ProfilePaymentModel(payment);

                    ViewModelLocator.ResetViewModel<SettingsPaymentsViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<SettingsPaymentsViewModel>();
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
                // Cleared after the push completes or fails, which re-enables all three commands
                // through the IsBusy setter.
                IsBusy = false;
            }
        }

        #endregion
    }
}
