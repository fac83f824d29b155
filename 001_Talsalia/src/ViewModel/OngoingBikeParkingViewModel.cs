/*
 * Shows an open-ended bike parking session in progress: elapsed time, start date, a periodically
 * refreshed price estimate and a closing-soon flag. Init must be called with the reservation
 * before Activate, since the update methods read ReservationDetails.Start and ReservationId.
 * Activate refreshes once, then starts a 10-second timer for the elapsed text and a one-minute
 * timer for the price; Deactivate and Cleanup stop both by clearing their run flags. The commands
 * open external map navigation, help pages, or the slot-id page that ends the parking, and three
 * of them are disabled while IsBusy is set.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Interface;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Xamarin.Forms;

namespace Talsalia.ViewModel
{
    public class OngoingBikeParkingViewModel : ViewModelBase, INavigable
    {
        private const float SHORTEST_PARKING_IN_HOURS = 0.5f; // 30 minutes

        private readonly INavigationService _navigationService;
        private readonly IParkingService _parkingService;

        private bool _isBusy;
        private string _parkingTimeElapsedText;
        private float? _estimatedPrice;
        private string _estimatedPriceText;
        private string _startDateText;
        private OpenEndedReservationDetailsModel _reservationDetails;
        /// <summary>
        /// Run flags stop the timers on their next tick. The generation counters let a newer timer
        /// retire any older one still scheduled, so repeated activation never leaves two timers
        /// updating the same text.
        /// </summary>
        private bool _runElapsedTimeTimer;
        private bool _runEstimatedPriceTimer;
        private int _elapsedTimeTimerGeneration;
        private int _estimatedPriceTimerGeneration;

        public ICommand NavigateToLotCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand HelpOptionsCommand { get; }
        public ICommand FinishBikeParkingCommand { get; }

        public OngoingBikeParkingViewModel(
            INavigationService navigationService,
            IParkingService parkingService)
        {
            _navigationService = navigationService;
            _parkingService = parkingService;

            NavigateToLotCommand = new RelayCommand(NavigateToLotAction, () => !IsBusy);
            HelpCommand = new RelayCommand(HelpAction);
            HelpOptionsCommand = new RelayCommand(HelpOptionsAction, () => !IsBusy);
            FinishBikeParkingCommand = new RelayCommand(FinishBikeParkingAction, () => !IsBusy);
        }

        #region Public Properties

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value changed, so CanExecuteChanged is raised
                // just on real transitions; HelpCommand has no condition and is left out.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    NavigateToLotCommand.RaiseCanExecuteChangedOnCommand();
                    HelpOptionsCommand.RaiseCanExecuteChangedOnCommand();
                    FinishBikeParkingCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public OpenEndedReservationDetailsModel ReservationDetails
        {
            get => _reservationDetails;
            private set => Set(
                () => ReservationDetails,
                ref _reservationDetails,
                value
            );
        }

        public string ParkingTimeElapsedText
        {
            get => _parkingTimeElapsedText;
            set => Set(
                () => ParkingTimeElapsedText,
                ref _parkingTimeElapsedText,
                value
            );
        }

        public float? EstimatedPrice
        {
            get => _estimatedPrice;
            set
            {
                if (Set(
                    () => EstimatedPrice,
                    ref _estimatedPrice,
                    value
                ))
                {
                    // EstimatedPriceText has its own backing field, so this notification only
                    // prompts bindings to re-read it; callers set the text themselves.
                    RaisePropertyChanged(() => EstimatedPriceText);
                }
            }
        }

        public string EstimatedPriceText
        {
            get => _estimatedPriceText;
            set => Set(
                () => EstimatedPriceText,
                ref _estimatedPriceText,
                value
            );
        }

        public string StartDateText
        {
            get => _startDateText;
            set => Set(
                () => StartDateText,
                ref _startDateText,
                value
            );
        }

        public bool IsClosingSoon
        {
            get
            {
                var isClosingSoon = false;

                if (ReservationDetails != null && ReservationDetails.AvailableUntil.HasValue)
                {
                    // Duration makes the difference absolute, so the flag is true within half an
                    // hour on either side of AvailableUntil. With 20 minutes left, 0.33 h <= 0.5
                    // gives true; with 45 minutes left, 0.75 h gives false. A null reservation or
                    // no AvailableUntil gives false.
                    var remainingParkingTimeInHours = (DateTime.Now.Subtract(ReservationDetails.AvailableUntil.Value)).Duration().TotalHours;

                    if (remainingParkingTimeInHours <= SHORTEST_PARKING_IN_HOURS)
                    {
                        isClosingSoon = true;
                    }
                }

                return isClosingSoon;
            }
        }

        #endregion

        #region Public Methods

        public void Init(OpenEndedReservationDetailsModel reservationDetails)
        {
            if (reservationDetails == null)
            {
                throw new ArgumentNullException(nameof(reservationDetails), "ReservationDetails should not be null!");
            }

            var now = DateTime.Now;
            // Start.Value throws if the reservation has no start time.
            ParkingTimeElapsedText = DateDiffFormatter.FormatDateDiff(reservationDetails.Start.Value, now);
            StartDateText = DateToCustomStringConverter.DateTimeToString(reservationDetails.Start, true);
            ReservationDetails = reservationDetails;

            // The price text shows this placeholder until the first successful price response
            // replaces it.
            EstimatedPriceText = TalsaliaResources.PriceQueryInProgressText;
        }

        private void InitElapsedTimeTimer()
        {
            _runElapsedTimeTimer = true;
            // Each start bumps the generation, and the callback captures its own value. Returning
            // false ends the Device timer, so only the latest timer keeps running, and only while
            // the run flag is set.
            var generation = ++_elapsedTimeTimerGeneration;
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                var run = _runElapsedTimeTimer && generation == _elapsedTimeTimerGeneration;
                if (run)
                {
                    UpdateParking();
                }

                return run;
            });
        }

        private void InitEstimatedPriceTimer()
        {
            _runEstimatedPriceTimer = true;
            var generation = ++_estimatedPriceTimerGeneration;
            // Same scheme as the elapsed-time timer, with a one-minute interval.
            Device.StartTimer(TimeSpan.FromMinutes(1), () =>
            {
                var run = _runEstimatedPriceTimer && generation == _estimatedPriceTimerGeneration;
                if (run)
                {
                    // Posts the request to the UI thread, which the price text is bound on, so the
                    // timer callback returns without waiting on the network.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await UpdateEstimatedPrice();
                    });
                }

                return run;
            });
        }

        #endregion

        #region Private Methods

        private void UpdateParking()
        {
            var now = DateTime.Now;
            // Recomputes the elapsed text from the fixed start time. IsClosingSoon is notified
            // because its getter reads the current clock and has no backing field to change.
            ParkingTimeElapsedText = DateDiffFormatter.FormatDateDiff(ReservationDetails.Start.Value, now);

            RaisePropertyChanged(() => IsClosingSoon);
        }

        private async Task UpdateEstimatedPrice()
        {
            try
            {
                // Only a non-null, successful response changes the price. Otherwise, and on any
                // exception (reported to crash tracking), the previous text stays, which is the
                // placeholder if no query has yet succeeded.
                var priceInfo = await _parkingService.GetCurrentPrice(Settings.SessionTicket, ReservationDetails.ReservationId);

                if (priceInfo != null)
                {
                    if (priceInfo.IsSuccessful)
                    {
                        EstimatedPrice = priceInfo.CurrentPrice;
                        // Positive prices are formatted with no decimals in the current culture
                        // plus the Ft suffix, so 1250 becomes "1,250 Ft" under an English culture;
                        // zero or less shows the still-free text.
                        EstimatedPriceText = EstimatedPrice.Value > 0f ? $"{EstimatedPrice:N0} Ft" : TalsaliaResources.IsStillFree;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion

        #region INavigable

        /// <summary>
        /// Runs the first updates right away instead of waiting for the first tick. The timers
        /// start only after the first price query finishes, so the one-minute price timer counts
        /// from that response.
        /// </summary>
        public async void Activate()
        {
            UpdateParking();
            await UpdateEstimatedPrice();

            InitElapsedTimeTimer();
            InitEstimatedPriceTimer();
        }

        public void Deactivate()
        {
            // Timers stop on their next tick rather than at once: a pending tick sees the cleared
            // flag and returns false without updating.
            _runElapsedTimeTimer = false;
            _runEstimatedPriceTimer = false;
        }

        #endregion

        public override void Cleanup()
        {
            base.Cleanup();
            _runElapsedTimeTimer = false;
            _runEstimatedPriceTimer = false;
        }

        private async void NavigateToLotAction()
        {
            Analytics.TrackEvent("OpenEndedOngoingParking.Navigate");

            // The analytics event is recorded even when the tap is ignored because an earlier
            // action is still running.
            if (IsBusy) return;

            try
            {
                // Without a geo location nothing happens and no error is shown; IsBusy covers only
                // the external maps call.
                if (ReservationDetails.ParkingLotAddress.HasGeoLocation)
                {
                    IsBusy = true;

                    var addressString = $"{ReservationDetails.ParkingLotName} ({ReservationDetails.ParkingLotAddress.AddressLine})";

                    await CrossExternalMaps.Current.NavigateTo(
                        addressString,
                        ReservationDetails.ParkingLotAddress.GeoLat.Value,
                        ReservationDetails.ParkingLotAddress.GeoLng.Value,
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

        private async void HelpAction()
        {
            Analytics.TrackEvent("OngoingBikeParking.Help");

            try
            {
                // Resetting first gives a fresh HelpViewModel. Its Url is set before the page is
                // pushed, so the page starts with the ongoing-parking help address.
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                var vm = SimpleIoc.Default.GetInstance<HelpViewModel>();

                var helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, "OngoingBikeParking");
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
            Analytics.TrackEvent("OngoingBikeParking.HelpOptions");

            await _navigationService.PushAsync("HelpOptionsPage");
        }

        private async void FinishBikeParkingAction()
        {
            // ReservationId is read with a null check, so the event can be sent even without
            // reservation details.
            var props = new System.Collections.Generic.Dictionary<string, string>
                {
                    ["ReservationId"] = ReservationDetails?.ReservationId.ToString()
                };
            Analytics.TrackEvent("OngoingBikeParking.StopParking", props);

            if (IsBusy) return;

            try
            {
                IsBusy = true;
                // The slot-id view model is prepared only when details exist, but the page is
                // pushed in either case; IsBusy blocks a second tap until the push completes.
                if (ReservationDetails != null)
                {
                    ViewModelLocator.ResetViewModel<BikeParkingEnterSlotIdViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<BikeParkingEnterSlotIdViewModel>();
                    vm.InitStop(ReservationDetails.ReservationId);
                }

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
    }
}
