/*
 * Shows a finished open-ended booking. Init turns the reservation into formatted start, end and
 * total-time texts and sets up the rating prompt; the commands let the user rate once, open maps
 * to the lot, get help or close. RateAction sends the rating with the session ticket and, on
 * success, locks rating and swaps the prompt text. IsBusy keeps rating and map navigation from
 * running twice at once. Close pops the page from the modal or the normal stack depending on
 * IsModal, which is computed from the navigation service and refreshed for bindings by Activate.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Service.Interface;
using Plugin.ExternalMaps;
using Microsoft.AppCenter.Crashes;
using Talsalia.Resource;

namespace Talsalia.ViewModel
{
    /// <summary>
    /// A ViewModel for displaying Open ended booking details screen
    /// </summary>
    public class OpenEndedBookingDetailsViewModel : ViewModelBase, INavigable
    {
        readonly INavigationService _navigationService;
        readonly IParkingService _parkingService;

        bool _isBusy;
        OpenEndedReservationDetailsModel _reservationDetails;

        string _startDateText;
        string _startTimeText;

        string _endDateText;
        string _endTimeText;

        string _totalParkingTimeText;

        bool _isRatingEnabled;
        string _pleaseRateYourParkingText;

        #region Commands

        public ICommand HelpCommand { get; private set; }

        public ICommand OpenGateCommand { get; private set; }
        public ICommand RateCommand { get; private set; }
        public ICommand NavigateToLotCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        #endregion

        #region Constructor

        public OpenEndedBookingDetailsViewModel(
            INavigationService navigationService,
            IParkingService parkingService)
        {
            _navigationService = navigationService;
            _parkingService = parkingService;

            // An empty model until Init, so bindings have a non-null reservation to read.
            _reservationDetails = new OpenEndedReservationDetailsModel();

            // Help has no can-execute check and runs even while busy. RateCommand receives the
            // chosen rating as an int parameter.
            HelpCommand = new RelayCommand(HelpAction);

            RateCommand = new RelayCommand<int>(RateAction, r => !IsBusy);
            NavigateToLotCommand = new RelayCommand(NavigateToLotAction, () => !IsBusy);
            CloseCommand = new RelayCommand(CloseAction, () => !IsBusy);
        }

        #endregion

        #region Properties

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Only on a real change is the rate command asked to re-query CanExecute, so the
                // rating buttons are disabled during the rating call.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    RateCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public OpenEndedReservationDetailsModel ReservationData
        {
            get => _reservationDetails;
            private set => Set(() => ReservationData, ref _reservationDetails, value);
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

        public string TotalParkingTimeText
        {
            get => _totalParkingTimeText;
            set => Set(() => TotalParkingTimeText, ref _totalParkingTimeText, value);
        }

        public string PleaseRateYourParkingText
        {
            get => _pleaseRateYourParkingText;
            set => Set(() => PleaseRateYourParkingText, ref _pleaseRateYourParkingText, value);
        }

        public bool IsRatingEnabled
        {
            get => _isRatingEnabled;
            set => Set(() => IsRatingEnabled, ref _isRatingEnabled, value);
        }

        /// <summary>
        /// Computed on every read, with no backing field or change notification of its own;
        /// Activate raises PropertyChanged for it.
        /// </summary>
        public bool IsModal
        {
            get
            {
                var isModal = false;
                try
                {
                    // Any exception from the navigation service is tracked, and the page is then
                    // treated as not modal.
                    isModal = _navigationService.IsModal("OpenEndedBookingDetailsPage");
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
                return isModal;
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Closes this page the way it was opened: from the modal stack when it is shown modally,
        /// otherwise from the normal stack.
        /// </summary>
        async void CloseAction()
        {
            try
            {
                if (IsModal)
                {
                    await _navigationService.PopModalAsync();
                }
                else
                {
                    await _navigationService.PopAsync();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        async void RateAction(int rateValue)
        {
            // Tracked before the busy check, so ignored taps are still counted.
            Analytics.TrackEvent(AppCenterMessages.OpenEndedBookingDetailsRate, new System.Collections.Generic.Dictionary<string, string> { { "ReservationId", ReservationData?.ReservationId.ToString() } });

            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // The server returns only success or failure. On false nothing changes and no
                // message is shown, so the user can rate again.
                bool isSuccessful = await _parkingService.RateReservationAsync(Settings.SessionTicket, ReservationData.ReservationId, rateValue);
                if (isSuccessful)
                {
                    // update rating and disable changing
                    ReservationData.RatingByDriver = rateValue;
                    // The same prompt text and lock that Init uses for an already rated booking.
                    PleaseRateYourParkingText = TalsaliaResources.YourRatingLabelText;
                    IsRatingEnabled = false;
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

        async void HelpAction()
        {
            // Records an analytics event, then opens the booking-details help topic as a modal,
            // without checking or setting busy.
            Analytics.TrackEvent(AppCenterMessages.OpenEndedBookingDetailsHelp);

            try
            {
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                HelpViewModel vm = SimpleIoc.Default.GetInstance<HelpViewModel>();
                string helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, "BookingDetails");
                vm.Url = helpUrl;

                await _navigationService.PushModalAndWrapAsync("HelpPage");

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        async void NavigateToLotAction()
        {
            if (IsBusy) return;

            try
            {
                // External maps opens only when the lot has coordinates; the nullable latitude and
                // longitude are read after that check.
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
                IsBusy = false;
            }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Initializes the ViewModel with reservation details
        /// </summary>
        /// <param name="reservationDetails"></param>
        public void Init(OpenEndedReservationDetailsModel reservationDetails)
        {
            if (reservationDetails == null)
            {
                throw new ArgumentNullException(nameof(reservationDetails), "ReservationDetails should not be null!");
            }

            // Every text is derived once here and is not recomputed if the model changes later.
            ReservationData = reservationDetails;

            if (reservationDetails.Start.HasValue)
            {
                StartDateText = DateToCustomStringConverter.DateTimeToDateString(reservationDetails.Start.Value, true);
                StartTimeText = DateToCustomStringConverter.DateTimeToTimeString(reservationDetails.Start.Value);
            }
            else
            {
                // A dash is shown for the date and time when the booking has no start.
                StartDateText = "-";
                StartTimeText = "-";
            }

            if (reservationDetails.End.HasValue)
            {
                EndDateText = DateToCustomStringConverter.DateTimeToDateString(reservationDetails.End, true);
                EndTimeText = DateToCustomStringConverter.DateTimeToTimeString(reservationDetails.End);
            }
            else
            {
                EndDateText = "-";
                EndTimeText = "-";
            }

            // show rating
            if (reservationDetails.RatingByDriver != null)
            {
                // An existing driver rating shows the your-rating label and locks the rating
                // control, as after a successful RateAction.
                PleaseRateYourParkingText = TalsaliaResources.YourRatingLabelText;
                IsRatingEnabled = false;
            }
            else
            {
                PleaseRateYourParkingText = TalsaliaResources.PleaseRateYourParkingLabelText;
                IsRatingEnabled = true;
            }

            // total parking time text if possible
            if (reservationDetails.Start.HasValue && reservationDetails.End.HasValue)
            {
                // Set only when both start and end are known. Otherwise null clears any text left
                // over from an earlier Init.
                TotalParkingTimeText = DateDiffFormatter.FormatDateDiff(ReservationData.Start.Value, reservationDetails.End.Value);
            }
            else
            {
                TotalParkingTimeText = null;
            }
        }

        public void Activate()
        {
            // Lets bindings re-read IsModal whenever the page becomes active, since the answer
            // depends on the current navigation stack.
            RaisePropertyChanged(() => IsModal);
        }

        public void Deactivate()
        {
        }

        #endregion
    }
}
