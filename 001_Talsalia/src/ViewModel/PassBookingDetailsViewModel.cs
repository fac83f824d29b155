/*
 * Shows one pass reservation on a details page and lets the user act on it. Init takes a
 * PassReservationDetailsModel and turns its optional start, end and driver rating into display
 * texts, using "-" or null where a value is missing. The commands then work on that same
 * ReservationData: rating it through IParkingService, opening external maps at the lot, mailing or
 * calling the company's support, opening help, and closing the page. IsBusy is the shared guard:
 * rating and lot navigation return early while it is set, set it for their awaited work and clear
 * it in finally. Exceptions inside actions go to Crashes.TrackError and are not rethrown.
 */
using System;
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
using Talsalia.Service.Interface;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Xamarin.Forms;

namespace Talsalia.ViewModel
{
    public class PassBookingDetailsViewModel : ViewModelBase, INavigable
    {
        readonly INavigationService _navigationService;
        readonly ILocalize _localizeService;
        readonly IParkingService _parkingService;
        readonly IDialogService _dialogService;
        readonly IDialer _dialerService;

        bool _isBusy;
        PassReservationDetailsModel _reservationDetails;
        string _totalParkingTimeText;
        bool _isRatingEnabled;
        string _pleaseRateYourParkingText;

        public ICommand HelpCommand { get; private set; }
        public ICommand OpenGateCommand { get; private set; }
        public ICommand RateCommand { get; private set; }
        public ICommand NavigateToLotCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand MailToCompanyCustomerServiceCommand { get; private set; }
        public ICommand CallCompanyCustomerServiceCommand { get; private set; }

        public PassBookingDetailsViewModel(INavigationService navigationService, ILocalize localizeService, IParkingService parkingService, IDialogService dialogService, IDialer dialerService)
        {
            _navigationService = navigationService;
            _localizeService = localizeService;
            _parkingService = parkingService;
            _dialogService = dialogService;
            _dialerService = dialerService;

            // An empty model is set here so getters such as HasCompanyAndSupport have a non-null
            // ReservationData to read before Init replaces it.
            _reservationDetails = new PassReservationDetailsModel();

            // Help, mail and call commands have no CanExecute predicate, so they stay enabled
            // while IsBusy is true.
            HelpCommand = new RelayCommand(HelpAction);
            // The command parameter is the rating value passed to RateAction; the CanExecute
            // lambda ignores it and depends only on IsBusy.
            RateCommand = new RelayCommand<int>(RateAction, rateValue => !IsBusy);
            NavigateToLotCommand = new RelayCommand(NavigateToLotAction, () => !IsBusy);
            CloseCommand = new RelayCommand(CloseAction, () => !IsBusy);

            MailToCompanyCustomerServiceCommand = new RelayCommand(MailToCompanyCustomerServiceAction);
            CallCompanyCustomerServiceCommand = new RelayCommand(CallCompanyCustomerServiceAction);
        }


        string _startDateText = null;
        string _startTimeText = null;
        string _endDateText = null;
        string _endTimeText = null;

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value actually changes, and only RateCommand is
                // then asked to re-evaluate CanExecute.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    RateCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public PassReservationDetailsModel ReservationData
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

        public string CustomerServiceText
        {
            get
            {
                // Returns null when there is no company or it has no support contact; otherwise
                // the resource format receives the company name upper-cased with invariant culture
                // rules.
                if (this.HasCompanyAndSupport)
                {
                    return string.Format(TalsaliaResources.CompanySupportLabelText, this.ReservationData.Company.CustomerCompanyName.ToUpperInvariant());
                }

                return null;
            }
        }

        /// <summary>
        /// The null check short-circuits, so HasSupportContact is read only when Company exists.
        /// </summary>
        public bool HasCompanyAndSupport => this.ReservationData.Company != null && this.ReservationData.Company.HasSupportContact;

        /// <summary>
        /// Asks the navigation service whether the page with key "PassBookingDetailsPage" is modal;
        /// any exception is tracked and the result falls back to false, which makes CloseAction use
        /// PopAsync.
        /// </summary>
        public bool IsModal
        {
            get
            {
                var isModal = false;

                try
                {
                    isModal = _navigationService.IsModal("PassBookingDetailsPage");
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                return isModal;
            }
        }

        /// <summary>
        /// async void, so an exception escaping here could not be observed by the command; the
        /// catch keeps every failure inside the method.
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

        /// <summary>
        /// The analytics event is sent before the busy check, so a tap ignored because of IsBusy is
        /// still counted; ?. turns a null ReservationData into a null id value.
        /// </summary>
        async void RateAction(int rateValue)
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedBookingDetailsRate, new System.Collections.Generic.Dictionary<string, string>
            {
                { "ReservationId", this.ReservationData?.ReservationId.ToString() }
            });

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // The service reports success as a bool; on false nothing local changes and no
                // message is shown.
                var success = await _parkingService.RateReservationAsync(Settings.SessionTicket, this.ReservationData.ReservationId, rateValue);
                if (success)
                {
                    // Records the rating on the model locally and switches the label to the "your
                    // rating" text, matching what Init shows for an already-rated reservation.
                    this.ReservationData.RatingByDriver = rateValue;
                    this.PleaseRateYourParkingText = TalsaliaResources.YourRatingLabelText;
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

        async void HelpAction()
        {
            Analytics.TrackEvent(AppCenterMessages.OpenEndedBookingDetailsHelp);

            try
            {
                // The HelpViewModel is reset so the next GetInstance returns a fresh instance, and
                // Url is set on it before the push so the help page opens with this page's help
                // address.
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                var vm = SimpleIoc.Default.GetInstance<HelpViewModel>();

                var helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, "BookingDetails");

                vm.Url = helpUrl;

                await _navigationService.PushModalAndWrapAsync("HelpPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Runs only when the lot address has a geolocation; otherwise the method ends without
        /// feedback, and finally still clears IsBusy.
        /// </summary>
        async void NavigateToLotAction()
        {
            if (IsBusy)
                return;

            try
            {
                if (this.ReservationData.ParkingLotAddress.HasGeoLocation)
                {
                    IsBusy = true;

                    // The destination label has the form "{lot name} ({address line})"; the
                    // coordinates are read with .Value, relying on HasGeoLocation having been
                    // true.
                    var addressString = string.Format("{0} ({1})", this.ReservationData.ParkingLotName, this.ReservationData.ParkingLotAddress.AddressLine);
                    await CrossExternalMaps.Current.NavigateTo(addressString, this.ReservationData.ParkingLotAddress.GeoLat.Value, this.ReservationData.ParkingLotAddress.GeoLng.Value, NavigationType.Default);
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
        /// A null argument throws ArgumentNullException instead of being tracked, so the caller
        /// must pass a model.
        /// </summary>
        public void Init(PassReservationDetailsModel reservationDetails)
        {
            if (reservationDetails == null)
            {
                throw new ArgumentNullException("reservationDetails", "ReservationDetails should not be null!");
            }

            this.ReservationData = reservationDetails;

            // Start uses the static converter and End uses the extension on the nullable value;
            // both pass true for the date part, so the two dates are formatted alike.
            if (reservationDetails.Start.HasValue)
            {
                this.StartDateText = DateToCustomStringConverter.DateTimeToDateString(reservationDetails.Start.Value, true);
                this.StartTimeText = DateToCustomStringConverter.DateTimeToTimeString(reservationDetails.Start.Value);
            }
            else
            {
                this.StartDateText = "-";
                this.StartTimeText = "-";
            }

            if (reservationDetails.End.HasValue)
            {
                this.EndDateText = reservationDetails.End.DateTimeToDateString(true);
                this.EndTimeText = reservationDetails.End.DateTimeToTimeString();
            }
            else
            {
                this.EndDateText = "-";
                this.EndTimeText = "-";
            }

            // An existing driver rating disables rating and shows the "your rating" label; without
            // one, rating is enabled with the prompt text.
            if (reservationDetails.RatingByDriver.HasValue)
            {
                this.PleaseRateYourParkingText = TalsaliaResources.YourRatingLabelText;
                this.IsRatingEnabled = false;
            }
            else
            {
                this.PleaseRateYourParkingText = TalsaliaResources.PleaseRateYourParkingLabelText;
                this.IsRatingEnabled = true;
            }

            // Duration is computed only when both ends are known, e.g. a reservation with no End
            // gets null and no total.
            if (reservationDetails.Start.HasValue && reservationDetails.End.HasValue)
            {
                this.TotalParkingTimeText = DateDiffFormatter.FormatDateDiff(this.ReservationData.Start.Value, reservationDetails.End.Value);
            }
            else
            {
                this.TotalParkingTimeText = null;
            }
        }

        void MailToCompanyCustomerServiceAction()
        {
            Analytics.TrackEvent("Company.MailToCustomerService");
            // The mailto URI is built from SupportEmail; a missing Company raises
            // NullReferenceException and an unusable address can make the Uri constructor throw,
            // and both go to TrackError.
            var link = string.Empty;
            try
            {
                link = string.Format("mailto:{0}", this.ReservationData.Company.SupportEmail);
                Device.OpenUri(new Uri(link));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void CallCompanyCustomerServiceAction()
        {
            Analytics.TrackEvent("Company.CallCustomerService");
            try
            {
                // A null Company throws here and is tracked; what Dial does with an empty number
                // depends on the IDialer implementation.
                _dialerService.Dial(this.ReservationData.Company.SupportPhone);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Called by navigation when the page becomes active; it raises a change for IsModal so
        /// bindings read it again, since the modal state is known only after the page is shown.
        /// </summary>
        public void Activate()
        {
            RaisePropertyChanged(() => IsModal);
        }

        /// <summary>
        /// Nothing is held between activations, so deactivation has nothing to release.
        /// </summary>
        public void Deactivate()
        {
        }

        /// <summary>
        /// Adds no cleanup of its own; base.Cleanup handles the ViewModelBase part.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
