/*
 * Displays a running open-ended car parking and lets the driver end it, walk through a gate,
 * navigate to the lot or open help. Init stores the reservation and seeds the texts. Activate then
 * refreshes once and starts two Device timers. Deactivate and Cleanup only clear the run flags,
 * and the timers stop on their next tick. Every action except the two help actions shares the
 * IsBusy flag, which blocks re-entry and, through CanExecute, disables the bound buttons. Ending
 * the parking confirms first, then follows the server's answer to a gate picker, a drive-out wait,
 * or the finished booking shown over the root page.
 */
using System;
using System.Collections.Generic;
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
    /// Ongoing open-ended parking of a car. While active, it refreshes the elapsed time every 10
    /// seconds and re-queries the price every minute, as the bike twin does. Finishing picks the
    /// exit gate when the lot has gates; otherwise the parking ends at once.
    /// </summary>
    public class OpenEndedOngoingParkingViewModel : ViewModelBase, INavigable
    {
        /// <summary>
        /// Threshold for IsClosingSoon: 0.5 hours is 30 minutes.
        /// </summary>
        const float SHORTEST_PARKING_IN_HOURS = 0.5f;

        readonly INavigationService _navigationService;
        readonly IParkingService _parkingService;
        readonly IOpenEndedParkingService _openEndedParkingService;
        readonly IDialogService _dialogService;
        /// <summary>
        /// Used only by OfferCallToSupport, to dial a support number after the driver confirms.
        /// </summary>
        readonly IDialer _dialerService;

        /// <summary>
        /// True while an action runs. The setter re-queries CanExecute on the four guarded
        /// commands.
        /// </summary>
        bool _isBusy;
        OpenEndedReservationDetailsModel _reservationDetails;
        string _parkingTimeElapsedText;
        float? _estimatedPrice;
        string _estimatedPriceText;
        string _startDateText;
        /// <summary>
        /// Keeps the 10-second timer rescheduling. Deactivate and Cleanup set it to false, and the
        /// callback returns it.
        /// </summary>
        bool _runElapsedTimeTimer;
        /// <summary>
        /// Bumped on every timer start. A callback left from an earlier Activate sees a newer value
        /// and returns false, so only the timer from the latest start keeps updating.
        /// </summary>
        int _elapsedTimeTimerGeneration;
        bool _runEstimatedPriceTimer;
        int _estimatedPriceTimerGeneration;

        public ICommand FinishParkingCommand { get; private set; }
        public ICommand OpenGateCommand { get; private set; }
        public ICommand NavigateToLotCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }
        public ICommand HelpOptionsCommand { get; private set; }

        public OpenEndedOngoingParkingViewModel(
            INavigationService navigationService,
            IParkingService parkingService,
            IOpenEndedParkingService openEndedParkingService,
            IDialogService dialogService,
            IDialer dialerService)
        {
            _navigationService = navigationService;
            _parkingService = parkingService;
            _openEndedParkingService = openEndedParkingService;
            _dialogService = dialogService;
            _dialerService = dialerService;

            // Empty model so bindings have an object before Init replaces it.
            _reservationDetails = new OpenEndedReservationDetailsModel();

            // HelpCommand has no CanExecute, so it stays usable while busy. The other commands are
            // disabled whenever IsBusy is true.
            HelpCommand = new RelayCommand(HelpAction);
            FinishParkingCommand = new RelayCommand(FinishParkingAction, () => !IsBusy);
            OpenGateCommand = new RelayCommand(OpenGateAction, () => !IsBusy);
            NavigateToLotCommand = new RelayCommand(NavigateToLotAction, () => !IsBusy);
            HelpOptionsCommand = new RelayCommand(HelpOptionsAction, () => !IsBusy);
        }

        #region Properties

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value actually changed, so CanExecute is
                // re-raised only on a real transition.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    FinishParkingCommand.RaiseCanExecuteChangedOnCommand();
                    OpenGateCommand.RaiseCanExecuteChangedOnCommand();
                    NavigateToLotCommand.RaiseCanExecuteChangedOnCommand();
                    HelpOptionsCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public OpenEndedReservationDetailsModel ReservationData
        {
            get => _reservationDetails;
            private set => Set(() => ReservationData, ref _reservationDetails, value);
        }

        /// <summary>
        /// Written by Init and by every UpdateParking tick.
        /// </summary>
        public string ParkingTimeElapsedText
        {
            get => _parkingTimeElapsedText;
            set => Set(() => ParkingTimeElapsedText, ref _parkingTimeElapsedText, value);
        }

        /// <summary>
        /// Stays null until the first successful price answer. EstimatedPriceText holds the
        /// in-progress text until then.
        /// </summary>
        public float? EstimatedPrice
        {
            get => _estimatedPrice;
            set => Set(() => EstimatedPrice, ref _estimatedPrice, value);
        }

        public string EstimatedPriceText
        {
            get => _estimatedPriceText;
            set => Set(() => EstimatedPriceText, ref _estimatedPriceText, value);
        }

        public string StartDateText
        {
            get => _startDateText;
            set => Set(() => StartDateText, ref _startDateText, value);
        }

        /// <summary>
        /// Computed on every read with no backing field, so UpdateParking announces a change on
        /// each tick for bindings to re-read it.
        /// </summary>
        public bool IsClosingSoon
        {
            get
            {
                if (ReservationData != null && ReservationData.AvailableUntil.HasValue)
                {
                    // The difference is taken as an absolute value in hours. For a close at 18:00,
                    // both 17:40 and 18:20 give 0.33 h and return true, while 16:00 gives 2 h and
                    // returns false.
                    var remainingParkingTimeInHours = DateTime.Now.Subtract(ReservationData.AvailableUntil.Value).Duration().TotalHours;
                    return remainingParkingTimeInHours <= SHORTEST_PARKING_IN_HOURS;
                }

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Must run before Activate. Start must have a value: the parking is running.
        /// </summary>
        public void Init(OpenEndedReservationDetailsModel reservationDetails)
        {
            // Null is rejected before any field is touched, so the previous reservation stays
            // intact.
            if (reservationDetails == null)
            {
                throw new ArgumentNullException(nameof(reservationDetails), "ReservationDetails should not be null!");
            }

            ReservationData = reservationDetails;
            // Start.Value throws when Start is null, which enforces the precondition that the
            // parking has started.
            ParkingTimeElapsedText = DateDiffFormatter.FormatDateDiff(reservationDetails.Start.Value, DateTime.Now);
            StartDateText = DateToCustomStringConverter.DateTimeToString(reservationDetails.Start, true);

            // Shown until the first price answer arrives.
            EstimatedPriceText = TalsaliaResources.PriceQueryInProgressText;
        }

        #region Timers

        void InitElapsedTimeTimer()
        {
            // Set before scheduling, so a Deactivate followed by Activate restarts the updates.
            _runElapsedTimeTimer = true;
            var generation = ++_elapsedTimeTimerGeneration;
            // Device.StartTimer keeps calling the callback on the interval for as long as it
            // returns true.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                // A callback from an older start stops itself here without updating anything.
                if (generation != _elapsedTimeTimerGeneration)
                    return false;
                // After Deactivate the flag is false, so no update runs, and returning false ends
                // the timer.
                if (_runElapsedTimeTimer)
                {
                    UpdateParking();
                }

                return _runElapsedTimeTimer;
            });
        }

        void InitEstimatedPriceTimer()
        {
            _runEstimatedPriceTimer = true;
            var generation = ++_estimatedPriceTimerGeneration;
            Device.StartTimer(TimeSpan.FromMinutes(1), () =>
            {
                if (generation != _estimatedPriceTimerGeneration)
                    return false;
                if (_runEstimatedPriceTimer)
                {
                    // The request is dispatched to the main thread, and the callback returns
                    // without waiting for it. A slow answer therefore does not delay the next
                    // tick.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await UpdateEstimatedPrice();
                    });
                }

                return _runEstimatedPriceTimer;
            });
        }

        void UpdateParking()
        {
            // Recomputed from Start and the current clock each time, so missed ticks do not
            // accumulate error.
            ParkingTimeElapsedText = DateDiffFormatter.FormatDateDiff(ReservationData.Start.Value, DateTime.Now);
            RaisePropertyChanged(() => IsClosingSoon);
        }

        /// <summary>
        /// Only a successful answer changes the price; otherwise the previous text stays.
        /// </summary>
        async Task UpdateEstimatedPrice()
        {
            try
            {
                // The price is requested for this reservation with the current session ticket.
                var priceInfo = await _parkingService.GetCurrentPrice(Settings.SessionTicket, ReservationData.ReservationId);
                if (priceInfo != null && priceInfo.IsSuccessful)
                {
                    EstimatedPrice = priceInfo.CurrentPrice;
                    // N0 gives no decimals and the culture's group separator. For example, 1250.4
                    // becomes "1,250 Ft" in an English culture. A price of 0 or less shows the
                    // still-free text.
                    EstimatedPriceText = EstimatedPrice.Value > 0f ? $"{EstimatedPrice:N0} Ft" : TalsaliaResources.IsStillFree;
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported to App Center and leaves the previous price and text
                // shown.
                Crashes.TrackError(ex);
            }
        }

        #endregion

        #region Actions

        async void FinishParkingAction()
        {
            // Tracked before the busy check, so a tap that is ignored while busy is still counted.
            Analytics.TrackEvent(AppCenterMessages.OpenEndedOngoingParkingStopParking, new Dictionary<string, string>
            {
                { "ReservationId", ReservationData?.ReservationId.ToString() }
            });

            // Guards re-entry inside the async void method as well as through CanExecute.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Without gates the parking ends at once, so the driver confirms first.
                var confirmed = await _dialogService.ShowMessage(
                    TalsaliaResources.FinishParkingConfirmationText,
                    TalsaliaResources.ConfirmationText,
                    TalsaliaResources.YesText.ToUpperInvariant(),
                    TalsaliaResources.NoText.ToUpperInvariant(),
                    c => { });

                // ShowMessage returns true only for the first (YES) button. NO leaves the parking
                // running.
                if (confirmed)
                {
                    await DoFinishParking();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from DoFinishParking, including navigation failures, end up here and
                // are only logged.
                Crashes.TrackError(ex);
            }
            finally
            {
                // Runs after the awaited dialog and navigation have finished, so IsBusy is false
                // on every path.
                IsBusy = false;
            }
        }

        async Task DoFinishParking()
        {
            // Callers must hold IsBusy. Each successful branch clears it itself before navigating.
            ParkingEndResultDto result = await _parkingService.EndParkingAsync(Settings.SessionTicket, ReservationData.ReservationId);

            // No answer at all is shown as an unknown error, with the app's own support number as
            // the call option.
            if (result == null)
            {
                await OfferCallToSupport(ServerErrorMessages.GetLocalizedMessage("error_unknown"), null);
            }
            else if (!result.IsSuccessful)
            {
                // The gate-loop error gets a close-only dialog. Every other error code offers a
                // support call.
                if (result.ErrorCode == "error_open_gate_loop")
                {
                    await _dialogService.ShowError(
                        ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                        TalsaliaResources.OpenGateFailedMessageText,
                        TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                        () => { });
                }
                else
                {
                    // The company's support phone from the answer is passed along.
                    // OfferCallToSupport falls back to the app's number when it is empty.
                    await OfferCallToSupport(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), result.CompanyCustomerSupportPhone);
                }
            }
            else if (result.GateIdentifications != null && result.GateIdentifications.Count > 0)
            {
                // The exit gate is picked next; the parking ends when it opens.
                ViewModelLocator.ResetViewModel<EndParkingPickGateViewModel>();
                // The pick-gate view model is reset and fetched from the container, then given the
                // reservation and its gates before the page is pushed.
                var vm = SimpleIoc.Default.GetInstance<EndParkingPickGateViewModel>();
                vm.InitOpenEnded(ReservationData.ReservationId, result.GateIdentifications);

                // Cleared before the push instead of waiting for the finally block, which runs
                // only after the push completes.
                IsBusy = false;
                await _navigationService.PushAsync("EndParkingPickGatePage");
            }
            else if (result.IsAsync)
            {
                // The parking ends once the car has driven out.
                ViewModelLocator.ResetViewModel<WaitingToDriveThroughGateViewModel>();
                var vm = SimpleIoc.Default.GetInstance<WaitingToDriveThroughGateViewModel>();
                vm.ReservationId = ReservationData.ReservationId;
                // Both flags false tell the waiting page that this is the end of an ordinary
                // parking.
                vm.IsStartParking = false;
                vm.IsPassParking = false;

                IsBusy = false;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS only, a 100 ms pause precedes the push.
                    await Task.Delay(100);
                }
                await _navigationService.PushAsync("WaitingToDriveThroughGatePage");
            }
            else
            {
                // Ended without a gate: the finished booking is shown, as after an exit gate.
                OpenEndedReservationDetailsDto bookingDetails = await _openEndedParkingService.GetReservationDetailsAsync(Settings.SessionTicket, ReservationData.ReservationId);

                // The map is told to refresh pins or zones and activities before the stack is
                // popped to root.
                MessagingCenter.Send(new InitMapMessage
                {
                    RefreshPinsOrZones = true,
                    RefreshActivities = true
                }, "InitMap");

                IsBusy = false;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Task.Delay(100);
                }

                // If the booking details come back null, the driver simply lands on the root page
                // with no booking shown.
                await _navigationService.PopToRootAsync();

                if (bookingDetails != null)
                {
                    ViewModelLocator.ResetViewModel<OpenEndedBookingDetailsViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<OpenEndedBookingDetailsViewModel>();
                    vm.Init(new OpenEndedReservationDetailsModel(bookingDetails));

                    await _navigationService.PushModalAndWrapAsync("OpenEndedBookingDetailsPage");
                }
            }
        }

        /// <summary>
        /// Walks in or out through a gate while the parking goes on.
        /// </summary>
        async void OpenGateAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedOngoingParkingOpenGate, new Dictionary<string, string>
            {
                { "ReservationId", ReservationData?.ReservationId.ToString() }
            });

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                OpenGateResultDto result = await _parkingService.OpenGateAsync(Settings.SessionTicket, ReservationData.ReservationId);

                // Success with at least one gate opens the gate picker. A successful answer with
                // no gates matches neither branch and shows nothing.
                if (result != null && result.IsSuccessful && result.GateIdentifications != null && result.GateIdentifications.Count > 0)
                {
                    ViewModelLocator.ResetViewModel<OpenGatePickGateViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<OpenGatePickGateViewModel>();
                    vm.ReservationId = ReservationData.ReservationId;
                    foreach (var gateIdentification in result.GateIdentifications)
                    {
                        vm.GateIdentificationList.Add(gateIdentification);
                    }

                    IsBusy = false;
                    await _navigationService.PushAsync("OpenGatePickGatePage");
                }
                else if (result == null || !result.IsSuccessful)
                {
                    // A null answer is shown as "error_unknown", and otherwise the server's error
                    // code is shown.
                    await _dialogService.ShowMessage(
                        ServerErrorMessages.GetLocalizedMessage(result?.ErrorCode ?? "error_unknown"),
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

        async void NavigateToLotAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedOngoingParkingNavigate);

            if (IsBusy)
                return;

            try
            {
                // Without a geolocation nothing happens. IsBusy is set only once navigation is
                // actually attempted.
                if (ReservationData.ParkingLotAddress != null && ReservationData.ParkingLotAddress.HasGeoLocation)
                {
                    IsBusy = true;

                    var addressString = $"{ReservationData.ParkingLotName} ({ReservationData.ParkingLotAddress.AddressLine})";
                    await CrossExternalMaps.Current.NavigateTo(
                        addressString,
                        ReservationData.ParkingLotAddress.GeoLat.Value,
                        ReservationData.ParkingLotAddress.GeoLng.Value,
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
        /// Not guarded by IsBusy, matching its command, which has no CanExecute.
        /// </summary>
        async void HelpAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedOngoingParkingHelp);

            try
            {
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                var vm = SimpleIoc.Default.GetInstance<HelpViewModel>();
                // The help URL is chosen by the user's language and the page key
                // "OngoingBookingDetails".
                vm.Url = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, "OngoingBookingDetails");

                await _navigationService.PushModalAndWrapAsync("HelpPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        async void HelpOptionsAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedOngoingParkingHelpOptions);

            await _navigationService.PushAsync("HelpOptionsPage");
        }

        #endregion

        /// <summary>
        /// Shows the error with a call button; the company's support number wins over the app's.
        /// </summary>
        async Task OfferCallToSupport(string message, string companyPhone)
        {
            // A true result means the call button was pressed. Closing does nothing further.
            var confirmed = await _dialogService.ShowMessage(
                message,
                TalsaliaResources.OpenGateFailedMessageText,
                TalsaliaResources.HelpOptionCallAsButtonText,
                TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                c => { });

            if (confirmed)
            {
                try
                {
                    // Dialing errors are logged and not shown to the driver.
                    _dialerService.Dial(!string.IsNullOrEmpty(companyPhone) ? companyPhone : Settings.CustomerServicePhoneNumber);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        #region INavigable

        /// <summary>
        /// The elapsed time updates at once and the first price answer is awaited before the timers
        /// start. The first timed price refresh therefore comes one minute after that answer.
        /// </summary>
        public async void Activate()
        {
            UpdateParking();
            await UpdateEstimatedPrice();

            InitElapsedTimeTimer();
            InitEstimatedPriceTimer();
        }

        /// <summary>
        /// Timers are not cancelled here. Each one notices the cleared flag at its next tick, up to
        /// 10 seconds or 1 minute later.
        /// </summary>
        public void Deactivate()
        {
            _runElapsedTimeTimer = false;
            _runEstimatedPriceTimer = false;
        }

        #endregion

        /// <summary>
        /// Also stops both timers, in case the view model is cleaned up without a Deactivate first.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _runElapsedTimeTimer = false;
            _runEstimatedPriceTimer = false;
        }
    }
}
