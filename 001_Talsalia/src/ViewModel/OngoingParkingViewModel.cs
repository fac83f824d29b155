/*
 * Drives the screen for a parking session in progress: Init stores the reservation, Activate fills
 * the countdown and starts a one-second timer, and Deactivate lets that timer stop. Each tick
 * recomputes the remaining-time text, the elapsed percentage and whether early finish is allowed,
 * all from PlannedEnd and the current clock. The user actions call the parking service with the
 * session ticket and the reservation id. On success they reset and fill the next view model
 * through the IoC container and navigate to its page; otherwise they show a localized error. The
 * actions share IsBusy, so one service call runs at a time and the bound buttons are disabled
 * meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Talsalia.Model;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Talsalia.Helpers;
using Microsoft.AppCenter.Crashes;
using Talsalia.Resource;
using System.Threading.Tasks;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Plugin.ExternalMaps;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    /// <summary>
    /// A ViewModel for ongoing parking
    /// </summary>
    public class OngoingParkingViewModel : ViewModelBase, INavigable
    {
        /// <summary>
        /// Minutes before PlannedEnd below which UpdateParking turns IsEarlyChechout off.
        /// </summary>
        const int EARLY_CHECHOUT_IN_MINS = 5;

        readonly INavigationService _navigationService;
        readonly ILocalize _localizeService;
        readonly IParkingService _parkingService;
        readonly IDialogService _dialogService;

        bool _isBusy;
        ReservationDetailsModel _reservationDetails;

        string _parkingTimeLeftText;
        float _parkingTimeElapsedPercentage;

        bool _isEarlyChechout;
        /// <summary>
        /// _runTimer lets Deactivate stop the running timer at its next tick. Every InitTimer call
        /// bumps _timerGeneration, so a timer started by an earlier Activate sees a newer
        /// generation and stops itself, leaving one timer updating the screen.
        /// </summary>
        bool _runTimer;
        int _timerGeneration;


        // Create the commands
        public ICommand HelpCommand { get; private set; }
        public ICommand HelpOptionsCommand { get; private set; }
        public ICommand FinishParkingCommand { get; private set; }
        public ICommand OpenGateCommand { get; private set; }
        public ICommand ExtendParkingCommand { get; private set; }
        public ICommand NavigateToLotCommand { get; private set; }

        /// <summary>
        /// Initializes a new instance of the OngoingParkingViewModel class.
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="localizeService"></param>
        /// <param name="parkingService"></param>
        /// <param name="dialogService"></param>
        public OngoingParkingViewModel(INavigationService navigationService,
                                       ILocalize localizeService,
                                       IParkingService parkingService,
                                       IDialogService dialogService)
        {
            _navigationService = navigationService;
            _localizeService = localizeService;
            _parkingService = parkingService;
            _dialogService = dialogService;

            // Starts with an empty reservation so bindings have defaults to read until Init
            // supplies the real one.
            ParkingTimeElapsedPercentage = 0.0f;
            ReservationData = new ReservationDetailsModel();

            // Help has no can-execute check and stays usable while busy; the other commands are
            // gated on IsBusy.
            HelpCommand = new RelayCommand(HelpAction);
            FinishParkingCommand = new RelayCommand(FinishParkingAction, () => !IsBusy);
            OpenGateCommand = new RelayCommand(OpenGateAction, () => !IsBusy);
            ExtendParkingCommand = new RelayCommand(ExtendParkingAction, () => !IsBusy);
            HelpOptionsCommand = new RelayCommand(HelpOptionsAction, () => !IsBusy);
            NavigateToLotCommand = new RelayCommand(NavigateToLotAction, () => !IsBusy);
        }

        /// <summary>
        /// Gets or sets a value indicating whether screen is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value changed, so CanExecute is re-queried just
                // on real transitions of the busy flag. This enables or disables the bound finish,
                // gate, extend and help-options buttons.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    FinishParkingCommand.RaiseCanExecuteChangedOnCommand();
                    OpenGateCommand.RaiseCanExecuteChangedOnCommand();
                    ExtendParkingCommand.RaiseCanExecuteChangedOnCommand();
                    HelpOptionsCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        /// <summary>
        /// Gets detailed data for the current reservation.
        /// </summary>
        /// <value>The reservation data.</value>
        public ReservationDetailsModel ReservationData
        {
            get => _reservationDetails;
            private set => Set(() => ReservationData, ref _reservationDetails, value);
        }

        /// <summary>
        /// Text for displaying parking time left only
        /// </summary>
        /// <value>The parking time left text.</value>
        public string ParkingTimeLeftText
        {
            get => _parkingTimeLeftText;
            set => Set(() => ParkingTimeLeftText, ref _parkingTimeLeftText, value);
        }

        /// <summary>
        /// Parking live progress percentage
        /// </summary>
        /// <value>The parking time elapsed percentage.</value>
        public float ParkingTimeElapsedPercentage
        {
            get => _parkingTimeElapsedPercentage;
            set => Set(() => ParkingTimeElapsedPercentage, ref _parkingTimeElapsedPercentage, value);
        }

        /// <summary>
        /// If driver is less than EARLY_CHECHOUT_IN_MINS before PlannedEnd, 
        /// then this field should be false and not allow to push on Finish button. 
        /// Should be true only if planned end is more than EARLY_CHECHOUT_IN_MINS 
        /// away and then this field should be true showing the Finish button.
        /// </summary>
        public bool IsEarlyChechout
        {
            get => _isEarlyChechout;
            set => Set(() => IsEarlyChechout, ref _isEarlyChechout, value);
        }

        /// <summary>
        /// Asks the server to open the gate for this reservation. When the server returns gates to
        /// choose from, they go to a fresh OpenGatePickGateViewModel and that page is shown.
        /// </summary>
        async void OpenGateAction()
        {
            // Returns at once if another action already holds the busy flag, so only one service
            // call runs at a time.
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                OpenGateResultDto openGateResult = 
                    await _parkingService.OpenGateAsync(Settings.SessionTicket, ReservationData.ReservationId);

                // A null result throws here and is tracked in the catch. A successful result with
                // no gates falls through and shows nothing.
                if (openGateResult.IsSuccessful && openGateResult.GateIdentifications != null && openGateResult.GateIdentifications.Count > 0)
                {
                    ViewModelLocator.ResetViewModel<OpenGatePickGateViewModel>();
                    OpenGatePickGateViewModel vm = SimpleIoc.Default.GetInstance<OpenGatePickGateViewModel>();
                    vm.ReservationId = ReservationData.ReservationId;
                    foreach (var gateId in openGateResult.GateIdentifications)
                        vm.GateIdentificationList.Add(gateId);

                    // Busy is cleared before awaiting the push, so the buttons here are not left
                    // disabled while the next page is open; the finally block clears it once more.
                    IsBusy = false;

                    await _navigationService.PushAsync("OpenGatePickGatePage");
                }
                else
                {
                    // Only a server failure shows a message: the localized text for its error
                    // code, under the open-gate failure title.
                    if(!openGateResult.IsSuccessful)
                        await _dialogService.ShowMessage(
                            ServerErrorMessages.GetLocalizedMessage(openGateResult.ErrorCode),
                            TalsaliaResources.OpenGateFailedMessageText);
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
        async void FinishParkingAction()
        {
            // The event is tracked before the busy check, so taps ignored because of a running
            // call are still counted. The null-conditional keeps this line from throwing when
            // there is no reservation.
            Analytics.TrackEvent(AppCenterMessages.OngoingParkingStopParking, new Dictionary<string, string> { { "ReservationId", ReservationData?.ReservationId.ToString() } });

            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // Awaited here so that an exception from the service call or from navigation
                // reaches the catch below, and busy is cleared only after the whole sequence ends.
                await DoFinishParking();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Ends the parking on the server and picks the next screen. When the result lists exit
        /// gates, it opens a gate picker; when there are none, it shows the finished booking
        /// details. A failure or a null result shows an error dialog.
        /// </summary>
        async Task DoFinishParking()
        {
            ParkingEndResultDto endParkingResult = 
                await _parkingService.EndParkingAsync(Settings.SessionTicket, ReservationData.ReservationId);

            if (endParkingResult != null)
            {
                if (endParkingResult.IsSuccessful)
                {
                    if (endParkingResult.GateIdentifications != null && endParkingResult.GateIdentifications.Count > 0)
                    {
                        // Gates to pick
                        ViewModelLocator.ResetViewModel<EndParkingPickGateViewModel>();
                        EndParkingPickGateViewModel vm = SimpleIoc.Default.GetInstance<EndParkingPickGateViewModel>();
                        vm.InitReservation(ReservationData.ReservationId, endParkingResult.GateIdentifications);

                        IsBusy = false;

                        await _navigationService.PushAsync("EndParkingPickGatePage");
                    }
                    else
                    {
                        // Ended at once (a lot without gates): the finished booking, as after an exit gate.
                        ReservationDetailsDto bookingDetails = await _parkingService.GetReservationDetailsAsync(Settings.SessionTicket, ReservationData.ReservationId);
                        // If the details call returns null, nothing is shown and the user stays on
                        // this screen.
                        if (bookingDetails != null)
                        {
                            ViewModelLocator.ResetViewModel<BookingDetailsViewModel>();
                            SimpleIoc.Default.GetInstance<BookingDetailsViewModel>().Init(new ReservationDetailsModel(bookingDetails));
                            IsBusy = false;
                            // Popping to root first removes the ongoing-parking pages from the
                            // stack, so closing the modal details returns to the root page rather
                            // than here.
                            await _navigationService.PopToRootAsync();
                            await _navigationService.PushModalAndWrapAsync("BookingDetailsPage");
                        }
                    }
                }
                else
                {
                    // fail
                    await _dialogService.ShowMessage(
                            ServerErrorMessages.GetLocalizedMessage(endParkingResult.ErrorCode),
                            TalsaliaResources.OpenGateFailedMessageText);
                }
            }
            else
            {
                // unknown error
                await _dialogService.ShowMessage(
                            ServerErrorMessages.GetLocalizedMessage("error_unknown"),
                            TalsaliaResources.OpenGateFailedMessageText);
            }
        }

        /// <summary>
        /// Opens the help page for the ongoing-booking topic as a modal; it neither checks nor sets
        /// the busy flag.
        /// </summary>
        async void HelpAction()
        {
            try
            {
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                HelpViewModel vm = SimpleIoc.Default.GetInstance<HelpViewModel>();
                string helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, "OngoingBookingDetails");
                vm.Url = helpUrl;

                await _navigationService.PushModalAndWrapAsync("HelpPage");

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        async void HelpOptionsAction()
        {
            await _navigationService.PushAsync("HelpOptionsPage");
        }

        async void ExtendParkingAction()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                // A null result throws on the next line and is only tracked in the catch.
                MaxExtensionDateResultDto result =
                    await _parkingService.GetMaxExtensionDateAsync(Settings.SessionTicket, this.ReservationData.ReservationId);

                // A missing ExtendableUntil means there is no upper limit. Otherwise the limit
                // must be strictly later than PlannedEnd plus the minimum extension. With
                // PlannedEnd at 14:00, a limit of exactly 14:00 plus the minimum is refused and
                // shows the not-extendable message.
                if (result.IsSuccessful)
                {
                    // if parking is extendable by at least the minimum extension, allow it
                    if (!result.ExtendableUntil.HasValue ||
                        (result.ExtendableUntil.HasValue && 
                            result.ExtendableUntil.Value > this.ReservationData.PlannedEnd.AddMinutes(ExtendParkingViewModel.MIN_EXTENSION_IN_MINS)))
                    {
                        // this is extendable..
                        // we also need to fetch prices for extension
                        List<int> extendWithMins = new List<int>()
                            {
                                ExtendParkingViewModel.MIN_EXTENSION_IN_MINS, 30, 60, 120, 180, 240
                            };

                        // Prices for every offered extension length are fetched in one call: the
                        // minimum, then 30 up to 240 minutes. They are passed with the limit to
                        // the extend screen's Init.
                        ExtensionFeeMultiResultDto priceResult = 
                            await _parkingService.GetExtensionFeeMultiAsync(
                                Settings.SessionTicket, 
                                this.ReservationData.ReservationId,
                                extendWithMins);

                        ViewModelLocator.ResetViewModel<ExtendParkingViewModel>();
                        ExtendParkingViewModel vm = SimpleIoc.Default.GetInstance<ExtendParkingViewModel>();
                        vm.Init(this.ReservationData, result.ExtendableUntil, priceResult.Prices);
                        // Unlike in the gate actions, busy is not cleared before this push; the
                        // finally block clears it once the push completes.
                        await _navigationService.PushAsync("ExtendParkingPage");   
                    }
                    else
                        await _dialogService.ShowMessage(
                            ServerErrorMessages.GetLocalizedMessage("error_parking_not_extendable"),
                            TalsaliaResources.ErrorText);
                }
                else
                {
                    // fail
                    await _dialogService.ShowMessage(
                            ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                            TalsaliaResources.ErrorText);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async void NavigateToLotAction()
        {
            if (IsBusy) return;

            try
            {
                // External maps opens only for a lot with coordinates, labelled with the lot name
                // and address line. The nullable coordinates are read only after HasGeoLocation is
                // true.
                if (ReservationData.ParkingLotAddress.HasGeoLocation)
                {
                    IsBusy = true;

                    var addressString = $"{ReservationData.ParkingLotName} ({ReservationData.ParkingLotAddress.AddressLine})";
                    await CrossExternalMaps.Current.NavigateTo(
                        addressString,
                        ReservationData.ParkingLotAddress.GeoLat.Value,
                        ReservationData.ParkingLotAddress.GeoLng.Value);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Also runs when the lot has no location, which just sets an already false flag
                // again.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Initializes the ViewModel with reservation details
        /// </summary>
        /// <param name="reservationDetails"></param>
        public void Init(ReservationDetailsModel reservationDetails)
        {
            if (reservationDetails == null)
            {
                throw new ArgumentNullException(nameof(reservationDetails), "ReservationDetails should not be null!");
            }

            // Replaces the reservation that the timer reads. It does not refresh the texts or
            // start the timer; Activate does that.
            ReservationData = reservationDetails;
        }

        /// <summary>
        /// Device.StartTimer repeats the callback every second for as long as it returns true.
        /// </summary>
        void InitTimer()
        {
            _runTimer = true;
            var generation = ++_timerGeneration;

            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // A newer InitTimer call has started its own timer, so this older one returns
                // false and ends.
                if (generation != _timerGeneration)
                    return false;
                UpdateParking();

                // False after Deactivate, which stops this timer at its next tick.
                return _runTimer;
            });
        }

        /// <summary>
        /// Computes the elapsed share of the planned duration as a percentage. With Start 10:00,
        /// PlannedEnd 12:00 and now 11:30, it is 90 / 120 * 100 = 75. Once now reaches PlannedEnd,
        /// it stays at 100.
        /// </summary>
        void UpdateParkingTimeElapsedPercentage(DateTime now)
        {
            // for how much of the time allocated has driver already consumed? - update live parking progress
            // planned duration in time spans
            if (now < ReservationData.PlannedEnd)
            {
                // Requires Start to have a value, because reading Value on an empty nullable
                // throws.
                var plannedDuration = ReservationData.PlannedEnd.Subtract(ReservationData.Start.Value);
                var alreadyElapsed = now.Subtract(ReservationData.Start.Value);

                ParkingTimeElapsedPercentage = (float)alreadyElapsed.TotalMinutes / (float)plannedDuration.TotalMinutes * 100.0f;
            }
            else
            {
                ParkingTimeElapsedPercentage = 100.0f;
            }
        }

        void UpdateParking()
        {
            // One clock reading serves the text, the percentage and the early-finish check, so all
            // three agree within a tick.
            DateTime now = DateTime.Now;
            ParkingTimeLeftText = DateDiffFormatter.FormatDateDiff(now, ReservationData.PlannedEnd);
            UpdateParkingTimeElapsedPercentage(now);

            // if time left is less than EARLY_CHECHOUT_IN_MINS, then this field should be false and not allow to push on Finish button
            // should be true only if planned end is more than EARLY_CHECHOUT_IN_MINS away and then this field should be true showing the Finish button
            var timeLeft = ReservationData.PlannedEnd.Subtract(now);
            // Examples: 7 minutes left gives true, 4 minutes left gives false, and a planned end
            // already passed gives false.
            if (timeLeft < TimeSpan.Zero)
            {
                IsEarlyChechout = false;
            }
            else
            {
                if (timeLeft.TotalMinutes < EARLY_CHECHOUT_IN_MINS)
                {
                    IsEarlyChechout = false;
                }
                else
                {
                    IsEarlyChechout = true;
                }
            }
        }

        public void Activate()
        {
            // Updates once right away, so the screen is filled before the first one-second tick.
            UpdateParking();
            // Each Activate starts a new timer and retires the previous one through the generation
            // counter.
            InitTimer();
        }

        public void Deactivate()
        {
            // Only stops the current timer at its next tick; the shown values stay as last
            // computed.
            _runTimer = false;
        }
    }
}
