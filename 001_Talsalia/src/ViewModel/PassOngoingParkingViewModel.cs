/*
 * View model for a screen showing an ongoing pass-based parking. Init takes the reservation
 * details and fills the start and elapsed-time texts. Activate refreshes them and starts a
 * 10-second timer that recomputes elapsed time and re-raises IsClosingSoon; Deactivate and Cleanup
 * stop it. Commands open a gate through the parking service, finish the parking by opening a gate
 * through the pass service, show help, start map navigation to the lot, and contact the company's
 * support. IsBusy blocks overlapping async actions and drives the commands' CanExecute. Init must
 * run before Activate, because UpdateParking reads ReservationData.Start.Value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using Plugin.ExternalMaps;
using Xamarin.Forms;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    public class PassOngoingParkingViewModel : ViewModelBase, INavigable
    {
        /// <summary>
        /// Threshold for IsClosingSoon, in hours: 0.5 means 30 minutes.
        /// </summary>
        private const float SHORTEST_PARKING_IN_HOURS = 0.5f;

        private readonly INavigationService _navigationService;
        private readonly ILocalize _localizeService;
        private readonly IParkingService _parkingService;
        private readonly IOpenEndedParkingService _openEndedParkingService;
        private readonly IPassService _passService;
        private readonly IDialogService _dialogService;
        private readonly IDialer _dialerService;

        private bool _isBusy;

        private PassReservationDetailsModel _reservationDetails;
        private string _parkingTimeElapsedText;
        private string _startDateText;

        /// <summary>
        /// Cleared by Deactivate and Cleanup; the running timer callback sees it on its next tick
        /// and returns false, which stops the timer.
        /// </summary>
        private bool _runElapsedTimeTimer = false;
        /// <summary>
        /// Incremented by each InitElapsedTimeTimer call; a timer whose captured generation no
        /// longer matches stops itself, so repeated activations never leave several timers running.
        /// </summary>
        private int _elapsedTimeTimerGeneration;

        public ICommand HelpCommand { get; private set; }
        public ICommand HelpOptionsCommand { get; private set; }

        public ICommand FinishParkingCommand { get; private set; }
        public ICommand OpenGateCommand { get; private set; }
        public ICommand NavigateToLotCommand { get; private set; }
        public ICommand MailToCompanyCustomerServiceCommand { get; private set; }
        public ICommand CallCompanyCustomerServiceCommand { get; private set; }

        public PassOngoingParkingViewModel(
            INavigationService navigationService,
            ILocalize localizeService,
            IParkingService parkingService,
            IDialogService dialogService,
            IDialer dialerService,
            IPassService passService,
            IOpenEndedParkingService openEndedParkingService
            )
        {
            _navigationService = navigationService;
            _localizeService = localizeService;
            _parkingService = parkingService;
            _dialogService = dialogService;
            _dialerService = dialerService;

            _passService = passService;
            _openEndedParkingService = openEndedParkingService;

            // Gives bindings a non-null object until Init replaces it with the real reservation.
            ReservationData = new PassReservationDetailsModel();

            // Init commands
            HelpCommand = new RelayCommand(HelpAction);
            // These commands are disabled while IsBusy is true; HelpCommand and the two support
            // commands have no such condition.
            FinishParkingCommand = new RelayCommand(FinishParkingAction, () => !IsBusy);
            OpenGateCommand = new RelayCommand(OpenGateAction, () => !IsBusy);
            HelpOptionsCommand = new RelayCommand(HelpOptionsAction, () => !IsBusy);
            NavigateToLotCommand = new RelayCommand(NavigateToLotAction, () => !IsBusy);

            MailToCompanyCustomerServiceCommand = new RelayCommand(MailToCompanyCustomerServiceAction);
            CallCompanyCustomerServiceCommand = new RelayCommand(CallCompanyCustomerServiceAction);
        }

        /// <summary>
        /// Gets or sets a IsBusy a property that controls whether a window should enter a busy
        /// state and UI should change accordingly and not allow user to e.g. click on some buttons.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }

            private set
            {
                // Set returns true only when the value actually changed, so CanExecute is
                // re-queried only on a real transition.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    // Update CanExecute on commands when this value changes
                    FinishParkingCommand.RaiseCanExecuteChangedOnCommand();
                    OpenGateCommand.RaiseCanExecuteChangedOnCommand();
                    HelpOptionsCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public PassReservationDetailsModel ReservationData
        {
            get { return _reservationDetails; }
            private set { Set(() => ReservationData, ref _reservationDetails, value); }
        }

        public string ParkingTimeElapsedText
        {
            get { return _parkingTimeElapsedText; }
            set { Set(() => ParkingTimeElapsedText, ref _parkingTimeElapsedText, value); }
        }

        public string StartDateText
        {
            get { return _startDateText; }
            set { Set(() => StartDateText, ref _startDateText, value); }
        }

        public bool IsClosingSoon
        {
            get
            {
                var isClosingSoon = false;

                if (ReservationData != null && ReservationData.AvailableUntil.HasValue)
                {
                    // Duration() makes the span absolute, so the same distance on either side of
                    // AvailableUntil counts. For example, 20 minutes before or after is 0.33 h,
                    // which is within 0.5 and gives true; 2 hours ahead gives false.
                    var remainingTimeSpan = DateTime.Now
                        .Subtract(ReservationData.AvailableUntil.Value)
                        .Duration();

                    var hoursRemaining = remainingTimeSpan.TotalHours;

                    if (hoursRemaining <= SHORTEST_PARKING_IN_HOURS)
                    {
                        isClosingSoon = true;
                    }
                }

                return isClosingSoon;
            }
        }

        private async void OpenGateAction()
        {
            Analytics.TrackEvent("PassOngoingParking.OpenGate", new Dictionary<string, string>
            {
                {"ReservationId", ReservationData?.ReservationId.ToString()}
            });

            // The analytics event above is sent even for taps ignored here because another action
            // is running.
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                // Get entry gate identifications
                OpenGateResultDto openGateResult = await _parkingService.OpenGateAsync(
                    Settings.SessionTicket,
                    ReservationData.ReservationId);

                // Navigation happens only on success with at least one gate; a success with no
                // gates ends silently, and a failure shows the localized server error.
                if (openGateResult.IsSuccessful &&
                    openGateResult.GateIdentifications != null &&
                    openGateResult.GateIdentifications.Count > 0)
                {
                    // Initialise view model
                    ViewModelLocator.ResetViewModel<OpenGatePickGateViewModel>();
                    // The reset above makes this a fresh instance, so its gate list starts empty
                    // before the returned gates are added.
                    var openGatePickGateVm = SimpleIoc.Default.GetInstance<OpenGatePickGateViewModel>();
                    openGatePickGateVm.ReservationId = ReservationData.ReservationId;
                    foreach (var gateIdentification in openGateResult.GateIdentifications)
                    {
                        openGatePickGateVm.GateIdentificationList.Add(gateIdentification);
                    }

                    // Busy is cleared before the push so the commands re-enable while the next
                    // page is shown; the finally block clears it again on every path.
                    IsBusy = false;

                    // Navigate to next page, giving entry gate options to user
                    await _navigationService.PushAsync("OpenGatePickGatePage");
                    openGatePickGateVm = null;

                }
                else if (!openGateResult.IsSuccessful)
                {
                    // The message text comes from the server error code, and the title is the
                    // generic open-gate failure text.
                    await _dialogService.ShowMessage(
                        ServerErrorMessages.GetLocalizedMessage(openGateResult.ErrorCode),
                        TalsaliaResources.OpenGateFailedMessageText);
                }

                openGateResult = null;
            }
            catch (Exception ex)
            {
                // This method is async void, so exceptions, including a null ReservationData, are
                // reported to crash tracking and swallowed rather than thrown to the caller.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Finishing the parking is done by opening a gate through the pass service with the pass
        /// id, not the reservation id. On success it pushes PassOpenGatePage prefilled with the
        /// pass id, lot name and returned gates.
        /// </summary>
        private async void FinishParkingAction()
        {
            Analytics.TrackEvent("PassOngoingParking.StopParking", new Dictionary<string, string>
            {
                {"ReservationId", ReservationData?.ReservationId.ToString()}
            });

            if (IsBusy) return;

            try
            {
                IsBusy = true;

                // Same result handling as OpenGateAction: navigation only on success with gates,
                // an error dialog only on failure.
                PassOpenGateResultDto openGateResult = await _passService.OpenGateAsync(
                    Settings.SessionTicket,
                    ReservationData.PassId
                    );

                if (openGateResult.IsSuccessful &&
                    openGateResult.GateIdentifications != null &&
                    openGateResult.GateIdentifications.Count > 0)
                {
                    // Initialise view model
                    ViewModelLocator.ResetViewModel<PassOpenGateViewModel>();
                    var passOpenGateVm = SimpleIoc.Default.GetInstance<PassOpenGateViewModel>();
                    passOpenGateVm.PassId = ReservationData.PassId;
                    passOpenGateVm.LotName = ReservationData.ParkingLotName;

                    foreach (var gateIdentification in openGateResult.GateIdentifications)
                    {
                        passOpenGateVm.GateIdentificationList.Add(gateIdentification);
                    }

                    IsBusy = false;

                    // Navigate to next page, giving gate options to user
                    await _navigationService.PushAsync("PassOpenGatePage");
                    passOpenGateVm = null;

                }
                else if (!openGateResult.IsSuccessful)
                {
                    await _dialogService.ShowMessage(
                        ServerErrorMessages.GetLocalizedMessage(openGateResult.ErrorCode),
                        TalsaliaResources.OpenGateFailedMessageText);
                }

                openGateResult = null;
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
        /// Resets the help view model, gives it the help URL for the user's language and the
        /// "OngoingBookingDetails" topic, and pushes the help page modally inside a wrapper.
        /// </summary>
        private async void HelpAction()
        {
            Analytics.TrackEvent("PassOngoingParking.Help");
            try
            {
                ViewModelLocator.ResetViewModel<HelpViewModel>();

                HelpViewModel vm = SimpleIoc.Default.GetInstance<HelpViewModel>();
                string helpUrl = Settings.GetPlatformSpecificHelpUrl(
                    Settings.UserLanguage,
                    "OngoingBookingDetails");
                vm.Url = helpUrl;

                await _navigationService.PushModalAndWrapAsync("HelpPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void HelpOptionsAction()
        {
            Analytics.TrackEvent("PassOngoingParking.HelpOptions");

            // Unlike the other actions, this one has no busy guard and no try/catch.
            await _navigationService.PushAsync("HelpOptionsPage");
        }
        
        private async void NavigateToLotAction()
        {
            Analytics.TrackEvent("PassOngoingParking.Navigate");

            if (IsBusy) return;

            try
            {
                // When the address has no geolocation the command does nothing. Otherwise the
                // external maps app gets a label like "Lot name (address line)" plus the latitude
                // and longitude.
                if (ReservationData.ParkingLotAddress.HasGeoLocation)
                {
                    IsBusy = true;
                    string addressString = $"{ReservationData.ParkingLotName} ({ReservationData.ParkingLotAddress.AddressLine})";
                    await CrossExternalMaps.Current.NavigateTo(addressString,
                        ReservationData.ParkingLotAddress.GeoLat.Value,
                        ReservationData.ParkingLotAddress.GeoLng.Value,
                        Plugin.ExternalMaps.Abstractions.NavigationType.Default);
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
        /// Initializes this view model with given details
        /// </summary>
        /// <param name="reservationDetails"></param>
        public void Init(PassReservationDetailsModel reservationDetails)
        {
            // Rejecting null here keeps the rest of the view model from running on missing
            // reservation data.
            if (reservationDetails == null)
            {
                throw new ArgumentNullException("reservationDetails", 
                    "ReservationDetails should not be null!");
            }

            var now = DateTime.Now;
            // Elapsed time is computed right away so the text is correct before the first timer
            // tick. The start must have a value, because Start.Value is read here.
            ParkingTimeElapsedText = DateDiffFormatter.FormatDateDiff(
                reservationDetails.Start.Value, now);

            StartDateText = DateToCustomStringConverter.DateTimeToString(reservationDetails.Start, true);

            // Assigned last, after both texts. IsClosingSoon is not raised here; Activate's
            // UpdateParking raises it.
            ReservationData = reservationDetails;
        }

        private void InitElapsedTimeTimer()
        {
            _runElapsedTimeTimer = true;
            // The generation value is captured by the lambda below; it identifies this timer for
            // its whole lifetime.
            var generation = ++_elapsedTimeTimerGeneration;

            // Device.StartTimer calls the callback every 10 seconds on the UI thread for as long
            // as the callback returns true.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                // A newer InitElapsedTimeTimer call has started a replacement timer, so this one
                // stops even if the run flag is true again.
                if (generation != _elapsedTimeTimerGeneration)
                    return false;
                if (_runElapsedTimeTimer)
                {
                    UpdateParking();
                }

                // True = Repeat again, False = Stop the timer
                return _runElapsedTimeTimer;
            });
        }

        private void UpdateParking()
        {
            var now = DateTime.Now;
            // Elapsed text runs from the reservation start to the current local time, using the
            // same formatter as Init.
            ParkingTimeElapsedText = DateDiffFormatter.FormatDateDiff(ReservationData.Start.Value, now);

            // Update the ParkingClosingSoon text
            RaisePropertyChanged(() => IsClosingSoon);
        }


        /// <summary>
        /// Neither computed property raises change notifications, so bindings read them from
        /// whatever ReservationData holds at binding time.
        /// </summary>
        public bool HasCompanyAndSupport => ReservationData.Company != null && ReservationData.Company.HasSupportContact;

        /// <summary>
        /// Fills the localized support label with the company name in upper case, or is null when
        /// no support contact exists.
        /// </summary>
        public string CustomerServiceText => HasCompanyAndSupport ?
            string.Format(TalsaliaResources.CompanySupportLabelText, ReservationData.Company.CustomerCompanyName.ToUpperInvariant()) : null;


        private void MailToCompanyCustomerServiceAction()
        {
            Analytics.TrackEvent("Company.MailToCustomerService");

            string url = string.Empty;
            try
            {
                // Builds a mailto URI from the support email; a failure from the Uri constructor
                // or from OpenUri is only logged.
                url = $"mailto:{ReservationData.Company.SupportEmail}";
                Device.OpenUri(new Uri(url));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

        private void CallCompanyCustomerServiceAction()
        {
            Analytics.TrackEvent("Company.CallCustomerService");

            try
            {
                // Hands the support phone number to the platform dialer service; any exception is
                // logged and swallowed.
                _dialerService.Dial(ReservationData.Company.SupportPhone);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #region INAVIGABLE
        /// <summary>
        /// Gets called when this page is active
        /// </summary>
        public void Activate()
        {
            // Refreshes first so the page shows current values at once, then starts the periodic
            // timer.
            UpdateParking();
            InitElapsedTimeTimer();
        }

        /// <summary>
        /// Gets called when this page is no longer active
        /// </summary>
        public void Deactivate()
        {
            // The timer does not stop immediately; it ends at its next tick, up to 10 seconds
            // later.
            _runElapsedTimeTimer = false;
        }
        #endregion

        public override void Cleanup()
        {
            base.Cleanup();

            // Stops the elapsed-time timer in the same way as Deactivate, after the base cleanup.
            _runElapsedTimeTimer = false;
        }
    }
}
