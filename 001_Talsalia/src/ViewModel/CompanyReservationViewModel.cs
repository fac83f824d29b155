/*
 * Drives a form for booking a company parking lot for one of the user's cars. Init loads the cars,
 * the lots sorted by name and the customer company from a CompanyReservationInitDto. Selecting a
 * lot resets the bookable date range and the default times, and the four planned date and time
 * setters adjust each other whenever arrival would fall after departure. ReservationAction asks
 * for confirmation, then DoBooking sends the reservation through ICompanyService, with IsBusy
 * keeping the booking and help commands from overlapping. The remaining commands open help, a mail
 * draft or a phone call to the company's support contacts, reporting failures to App Center.
 */
using GalaSoft.MvvmLight;
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    public class CompanyReservationViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;
        private readonly ICompanyService _companyService;
        private readonly IDialogService _dialogService;
        private readonly IDialer _dialerService;

        private bool _isBusy;
        private ObservableCollection<CompanyLotRowModel> _companyLotList;
        private CompanyLotRowModel _currentCompanyLot;
        private CompanyModel _company;

        private ObservableCollection<Car> _carList;
        private Car _currentCar;
        private DateTime _plannedArrivalDate;
        private DateTime _plannedDepartureDate;
        private TimeSpan _plannedArrivalTime;
        private TimeSpan _plannedDepartureTime;
        private DateTime _earliestPossibleBookingDate;
        private DateTime _latestPossibleBookingDate;
        private AlertMeOption _selectedAlertMeOption;
        private ObservableCollection<AlertMeOption> _availableAlertMeOptions;

        public ICommand ReservationCommand { get; private set; }
        public ICommand DisplayHelpCommand { get; private set; }
        public ICommand MailToCompanyCustomerServiceCommand { get; private set; }
        public ICommand CallCompanyCustomerServiceCommand { get; private set; }

        public CompanyReservationViewModel(INavigationService navigationService, ICompanyService companyService, IDialogService dialogService, IDialer dialerService)
        {
            _navigationService = navigationService;
            _companyService = companyService;
            _dialogService = dialogService;
            _dialerService = dialerService;
            CompanyLotList = new ObservableCollection<CompanyLotRowModel>();
            CarList = new ObservableCollection<Car>();
            // The values 0, 30, 60 and 90 become alertMeBeforeMins in DoBooking; the first entry,
            // value 0, means no alert and is sent as null.
            AvailableAlertMeOptions = new ObservableCollection<AlertMeOption>()
            {
                new AlertMeOption(0, TalsaliaResources.AlertMeNoNeed),
                new AlertMeOption(30, string.Format(TalsaliaResources.AlertMeCustom, 30)),
                new AlertMeOption(60, string.Format(TalsaliaResources.AlertMeCustom, 60)),
                new AlertMeOption(90, string.Format(TalsaliaResources.AlertMeCustom, 90))
            };
            // The form starts on the no-alert option.
            SelectedAlertMeOption = AvailableAlertMeOptions.FirstOrDefault();

            // Both the booking and the help command are disabled while IsBusy is true.
            ReservationCommand = new RelayCommand(ReservationAction, () => !IsBusy);
            DisplayHelpCommand = new RelayCommand<string>(DisplayHelpAction, (section) => !IsBusy);
            MailToCompanyCustomerServiceCommand = new RelayCommand(MailToCompanyCustomerServiceAction);
            CallCompanyCustomerServiceCommand = new RelayCommand(CallCompanyCustomerServiceAction);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value actually changed, so the command
                // notifications fire only on real transitions.
                var changed = Set(() => IsBusy, ref _isBusy, value);
                if (changed)
                {
                    // Both commands' CanExecute reads IsBusy, so both are notified here to have
                    // bound controls re-query it.
                    ReservationCommand.RaiseCanExecuteChangedOnCommand();
                    DisplayHelpCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public ObservableCollection<CompanyLotRowModel> CompanyLotList
        {
            get { return _companyLotList; }
            set
            {
                Set(() => CompanyLotList, ref _companyLotList, value);
            }
        }

        public CompanyLotRowModel CurrentCompanyLot
        {
            get
            {
                return _currentCompanyLot;
            }
            set
            {
                // Changing the lot recomputes the bookable window: it first resets to today
                // through one year ahead, then, for a lot with a time restriction, narrows it to
                // the lot's own earliest and latest dates.
                var changed = Set(() => CurrentCompanyLot, ref _currentCompanyLot, value);
                if (changed)
                {
                    DateTime dateNow = DateTime.Now;
                    EarliestPossibleBookingDate = dateNow.Date;
                    LatestPossibleBookingDate = dateNow.Date.AddYears(1);

                    if (_currentCompanyLot != null)
                    {
                        if (HasReservationTimeRestriction)
                        {
                            // A lot that reports a restriction must supply both bounds, since
                            // reading Value on an empty nullable throws.
                            var earliestPossibleBooking = _currentCompanyLot.EarliestPossibleBookingTime.Value.Date;
                            var latestPossibleBooking = _currentCompanyLot.LatestPossibleBookingTime.Value.Date;

                            // Only the arrival is pulled forward and only the departure pulled
                            // back; e.g. for a lot bookable from day 10 to day 20, an arrival on
                            // day 5 moves to day 10 and a departure on day 25 moves to day 20.
                            if (PlannedArrivalDate.Date < earliestPossibleBooking)
                            {
                                PlannedArrivalDate = earliestPossibleBooking;
                            }

                            if (PlannedDepartureDate.Date > latestPossibleBooking)
                            {
                                PlannedDepartureDate = latestPossibleBooking;
                            }
                            
                            EarliestPossibleBookingDate = earliestPossibleBooking;
                            LatestPossibleBookingDate = latestPossibleBooking;
                        }

                        // HasReservationTimeRestriction is derived from the selected lot and has
                        // no setter, so its change has to be raised by hand.
                        RaisePropertyChanged(() => HasReservationTimeRestriction);

                        // Set today's default time for arrival and departure
                        if (EarliestPossibleBookingDate.Date == dateNow.Date)
                        {
                            // Only when the window starts today do both times jump to the current
                            // time of day; a window that starts later keeps the existing times.
                            PlannedArrivalTime = DateTime.Now.TimeOfDay;
                            PlannedDepartureTime = DateTime.Now.TimeOfDay;
                        }
                    }
                }
            }
        }

        public CompanyModel Company
        {
            get { return _company; }
            set
            {
                Set(() => Company, ref _company, value);
            }
        }

        public ObservableCollection<Car> CarList
        {
            get { return _carList; }
            set
            {
                Set(() => CarList, ref _carList, value);
            }
        }

        public Car CurrentCar
        {
            get
            {
                return _currentCar;
            }
            set
            {
                var changed = Set(() => CurrentCar, ref _currentCar, value);
                if (changed)
                {
                    // CarType is computed from the selected car, so its change is raised together
                    // with it.
                    RaisePropertyChanged(() => CarType);
                }
            }
        }

        public string CarType
        {
            get {
                // Without a selected car the generic car label is shown.
                if (_currentCar != null)
                {
                    return _currentCar.CarType.ToDisplayName();
                }
                else
                {
                    return TalsaliaResources.CarType_Car;
                }
            }
        }

        public bool HasReservationTimeRestriction
        {
            get
            {
                // Reads false when no lot is selected.
                return _currentCompanyLot?.HasReservationTimeRestriction ?? false;
            }
        }

        public ObservableCollection<AlertMeOption> AvailableAlertMeOptions
        {
            get
            {
                return _availableAlertMeOptions;
            }
            set
            {
                Set(() => AvailableAlertMeOptions, ref _availableAlertMeOptions, value);
            }
        }

        public AlertMeOption SelectedAlertMeOption
        {
            get
            {
                return _selectedAlertMeOption;
            }
            set
            {
                Set(() => SelectedAlertMeOption, ref _selectedAlertMeOption, value);
            }
        }

        public DateTime EarliestPossibleBookingDate
        {
            get { return _earliestPossibleBookingDate; }
            set { Set(() => EarliestPossibleBookingDate, ref _earliestPossibleBookingDate, value); }
        }

        public DateTime LatestPossibleBookingDate
        {
            get { return _latestPossibleBookingDate; }
            set { Set(() => LatestPossibleBookingDate, ref _latestPossibleBookingDate, value); }
        }

        /// <summary>
        /// The four planned setters mirror each other: when a change puts arrival after departure,
        /// the other side's date and time are overwritten from the side just changed. Those
        /// assignments re-enter the mirrored setters, and Set's change check ends the cascade once
        /// a value is unchanged.
        /// </summary>
        public DateTime PlannedArrivalDate
        {
            get { return _plannedArrivalDate; }
            set
            {
                var changed = Set(() => PlannedArrivalDate, ref _plannedArrivalDate, value);
                if (changed)
                {
                    RaisePropertyChanged(() => PlannedArrivalDateTime);
                    // Compares the combined date-times, so a later arrival time on the same day
                    // counts just like a later arrival date.
                    if (PlannedArrivalDateTime > PlannedDepartureDateTime)
                    {
                        PlannedDepartureDate = PlannedArrivalDate;
                        PlannedDepartureTime = PlannedArrivalTime;
                    }
                }
            }
        }

        public TimeSpan PlannedArrivalTime
        {
            get { return _plannedArrivalTime; }
            set
            {
                var changed = Set(() => PlannedArrivalTime, ref _plannedArrivalTime, value);
                if (changed)
                {
                    RaisePropertyChanged(() => PlannedArrivalDateTime);
                    if (PlannedArrivalDateTime > PlannedDepartureDateTime)
                    {
                        PlannedDepartureTime = PlannedArrivalTime;
                        PlannedDepartureDate = PlannedArrivalDate;
                    }
                }
            }
        }

        public DateTime PlannedDepartureDate
        {
            get { return _plannedDepartureDate; }
            set
            {
                var changed = Set(() => PlannedDepartureDate, ref _plannedDepartureDate, value);
                if (changed)
                {
                    // Moving departure before arrival pulls the arrival over instead, e.g. on the
                    // same day with arrival at 09:00, setting departure to 08:00 sets the arrival
                    // time to 08:00 and leaves the arrival date unchanged.
                    RaisePropertyChanged(() => PlannedDepartureDateTime);
                    if (PlannedDepartureDateTime < PlannedArrivalDateTime)
                    {
                        PlannedArrivalDate = PlannedDepartureDate;
                        PlannedArrivalTime = PlannedDepartureTime;
                    }
                }
            }
        }

        public TimeSpan PlannedDepartureTime
        {
            get { return _plannedDepartureTime; }
            set
            {
                var changed = Set(() => PlannedDepartureTime, ref _plannedDepartureTime, value);
                if (changed)
                {
                    RaisePropertyChanged(() => PlannedDepartureDateTime);
                    if (PlannedDepartureDateTime < PlannedArrivalDateTime)
                    {
                        PlannedArrivalTime = PlannedDepartureTime;
                        PlannedArrivalDate = PlannedDepartureDate;
                    }
                }
            }
        }

        public DateTime PlannedArrivalDateTime
        {
            get {
                // Adds the time as minutes to midnight of the chosen date, e.g. a time of 14:30
                // adds 870 minutes.
                return PlannedArrivalDate.Date.AddMinutes(PlannedArrivalTime.TotalMinutes);
            }
        }

        public DateTime PlannedDepartureDateTime
        {
            get
            {
                return PlannedDepartureDate.Date.AddMinutes(PlannedDepartureTime.TotalMinutes);
            }
        }

        public string CustomerServiceText
        {
            get
            {
                // Needs Company to be set, which Init does, before a binding reads it.
                return string.Format(TalsaliaResources.CompanySupportLabelText, Company.CustomerCompanyName.ToUpperInvariant());
            }
        }

        /// <summary>
        /// Rebuilds the lists and selections from dto; AvailableCars must not be null, while
        /// AvailableParkingLots may be null or empty.
        /// </summary>
        public void Init(CompanyReservationInitDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto), "CompanyReservationInitDto should not be null!");
            }

            CarList.Clear();
            foreach(var item in dto.AvailableCars)
            {
                CarList.Add(new Car(item));
            }
            if (dto.Car != null)
            {
                // SingleOrDefault leaves CurrentCar null when the dto's car is not among the
                // available cars, and throws if two cars share its CarId.
                CurrentCar = CarList.SingleOrDefault(c => c.CarId == dto.Car.CarId);
            }

            CompanyLotList.Clear();
            if (dto.AvailableParkingLots != null && dto.AvailableParkingLots.Count > 0) {
                // Lots are listed ordered by name.
                foreach(var lot in dto.AvailableParkingLots.OrderBy(c => c.Name))
                {
                    CompanyLotList.Add(new CompanyLotRowModel(lot));
                }
            }
            // The first lot becomes current, which runs the CurrentCompanyLot setter to set up the
            // booking window and default times; with no lots it stays null.
            CurrentCompanyLot = CompanyLotList.FirstOrDefault();

            // Each new form starts again without an alert.
            SelectedAlertMeOption = AvailableAlertMeOptions.FirstOrDefault();

            Company = new CompanyModel(dto.CustomerCompany);
         }

        private async void ReservationAction()
        {
            // Ids are turned into strings through null propagation, so a missing lot or car is
            // logged as a null value rather than throwing.
            var props = new Dictionary<string, string>
            {
                { "ParkingLotId", CurrentCompanyLot?.ParkingLotId.ToString() },
                { "CarId", CurrentCar?.CarId.ToString() },
                { "PlannedArrivalDateTime", string.Format("{0:yyyy-MM-dd HH:mm}", PlannedArrivalDateTime) },
                { "PlannedDepartureDateTime", string.Format("{0:yyyy-MM-dd HH:mm}", PlannedDepartureDateTime) }
            };

            // The event is tracked before the check below, so attempts without a lot or car are
            // counted too.
            Analytics.TrackEvent("CompanyReservation.Book", props);

            // Without both a lot and a car nothing is booked and no message is shown.
            if (CurrentCompanyLot == null || CurrentCar == null)
            {
                return;
            }

            await _dialogService.ShowMessage(
                            string.Format(TalsaliaResources.CompanyBookingConfirmationText,
                            CurrentCompanyLot.Name, CurrentCar.DisplayName, PlannedArrivalDateTime, PlannedDepartureDateTime),
                            TalsaliaResources.ConfirmationText,
                            TalsaliaResources.BookButtonText.ToUpperInvariant(), TalsaliaResources.CancelButtonText.ToUpperInvariant(), async (confirmed) =>
                            {
                                // Booking starts only when the user confirms; cancelling just
                                // closes the dialog.
                                if (confirmed)
                                {
                                    await DoBooking();
                                }
                            });
        }

        private async Task DoBooking()
        {
            // Returns at once if a booking or a help action is already running.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;

                int? alertMeBeforeMins = null;
                // The no-alert option is sent as null rather than as 0 minutes.
                if (SelectedAlertMeOption.Value != 0)
                {
                    alertMeBeforeMins = SelectedAlertMeOption.Value;
                }

                // Sends the stored session ticket with the lot, the car and the combined arrival
                // and departure date-times shown in the form.
                var reservationResult = await _companyService.CreateReservation(Helpers.Settings.SessionTicket, CurrentCompanyLot.ParkingLotId,
                    CurrentCar.CarId, PlannedArrivalDateTime,
                    PlannedDepartureDateTime, alertMeBeforeMins);

                if (reservationResult.IsSuccessful)
                {
                    // IsBusy is cleared before the dialog is awaited so the commands become usable
                    // while it is open; the finally block clears it again on the exception path.
                    IsBusy = false;
                    await _dialogService.ShowMessage(Resource.TalsaliaResources.BookingSuccessfulText, Resource.TalsaliaResources.InformationText, "OK",
                    async () =>
                    {
                        // After a success the dialog's callback pops the reservation page.
                        await _navigationService.PopAsync();
                    });
                }
                else
                {
                    IsBusy = false;
                    // The server's error code is turned into a localized message, and the dialog's
                    // callback does nothing.
                    await _dialogService.ShowError(ServerErrorMessages.GetLocalizedMessage(reservationResult.ErrorCode), Resource.TalsaliaResources.ReservationFailedMessageText, "OK", () =>
                    {
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are only reported to App Center; the user sees no message.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void DisplayHelpAction(string helpSection)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // The HelpViewModel registration is reset before the instance is fetched, and its
                // Url is set before the help page is pushed.
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                var vm = SimpleIoc.Default.GetInstance<HelpViewModel>();

                // The URL depends on the user's language and on the section passed in as the
                // command parameter.
                string helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, helpSection);
                vm.Url = helpUrl;

                await _navigationService.PushModalAndWrapAsync("HelpPage");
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

        private void MailToCompanyCustomerServiceAction()
        {
            Analytics.TrackEvent("Company.MailToCustomerService");

            // An address that does not form a valid mailto URI makes the Uri constructor throw
            // UriFormatException, and a null Company throws too; both are caught and tracked.
            string uri = string.Empty;
            try
            {
                uri = $"mailto:{Company.SupportEmail}";
                Device.OpenUri(new Uri(uri));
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
                // Any exception from dialing, including one from a null Company, is tracked
                // instead of propagating.
                _dialerService.Dial(Company.SupportPhone);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Activation needs no work here, because the form's state is prepared by Init.
        /// </summary>
        public void Activate()
        {
        }

        public void Deactivate()
        {
        }
    }
}
