/*
 * Backs a page that shows one street-parking zone and lets the user start parking there. Init
 * fills the display texts, the car list and the payment choice from a zone-info DTO, with a flag
 * set so the car-change refresh does not run. After that, choosing another car reloads the zone
 * profile for that car type in the background, and a version counter keeps only the newest reply.
 * The start command checks login, shows a confirmation built from the current state and calls the
 * parking service with the renewal, car, payment and reminder choices. It then returns to the root
 * page, or sends the error code to a dialog, the payment settings page or the dialer. IsBusy keeps
 * the start flow and the payment-settings navigation from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Views;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Talsalia.Service.Interface;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using Talsalia.Service.Dto;
using Talsalia.Resource;
using Talsalia.Model;
using Talsalia.Helpers;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Talsalia.Messages;
using GalaSoft.MvvmLight.Ioc;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    /// <summary>
    /// Expects Init to have set ZoneProfile before the start command runs or the car changes,
    /// because both read ZoneProfile.ZoneCode.
    /// </summary>
    public class StreetParkingZoneProfileViewModel : ViewModelBase, INavigable
    {
        #region Private members

        /// <summary>
        /// The services come in through the constructor and are never replaced, so every call in
        /// this class uses the same instances.
        /// </summary>
        private readonly INavigationService _navigationService;
        private readonly IStreetParkingService _streetParkingService;
        private readonly IProfileService _profileService;
        private readonly IDialogService _dialogService;
        private readonly IDialer _dialerService;

        /// <summary>
        /// Replaced as a whole by Init and by the background refresh. Its members are never changed
        /// in place here.
        /// </summary>
        private StreetParkingZoneModel _zoneProfile;

        /// <summary>
        /// True while the start flow or the payment-settings navigation runs. Both check it on
        /// entry and return early when it is set.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Set only after the user confirms the start. It is cleared in the start action's finally
        /// block, so it never outlives that call.
        /// </summary>
        private bool _isProgressBarVisible;

        /// <summary>
        /// Tells the view whether the DTO supplied any cars. It is not tied to CurrentCar, which
        /// can still be null when no car matches.
        /// </summary>
        private bool _hasCar;

        // Time
        private string _operationStartDateText;
        private string _operationEndDateText;

        // Pricing
        private string _zonePricingInfoText;
        private string _maxParkingLengthText;

        /// <summary>
        /// Both renewal flags are passed unchanged to StartParkingAsync and also shape the
        /// confirmation text.
        /// </summary>
        private bool _isAutomaticRenewal;
        private bool _isAutomaticRenewalNextDay;

        /// <summary>
        /// Copied from the DTO in Init for the view to bind.
        /// </summary>
        private bool _isStartable;

        /// <summary>
        /// Created in the constructor, so Init can add to it without a null check.
        /// </summary>
        private ObservableCollection<Car> _carList;
        private Car _currentCar;

        /// <summary>
        /// Picks COMPANY or BANK_CARD as the payment mode sent when parking starts.
        /// </summary>
        private bool _isCostBearedByCompany;
        private string _companyName;

        /// <summary>
        /// Drives the ongoing-parking reminder. Only the exact values matched in
        /// GetOngoingReminderMinutes and GetOngoingReminderDateTime produce a reminder.
        /// </summary>
        private double _sliderValue;
        private bool _reminderDateEnabled;
        private DateTime? _reminderDate;
        private TimeSpan _reminderTime;

        /// <summary>
        /// True only inside Init. It stops the CurrentCar setter from starting a zone refresh while
        /// Init is still filling state.
        /// </summary>
        private bool _isInitInProgress = false;

        /// <summary>
        /// Incremented for each zone refresh; only the latest refresh may replace ZoneProfile.
        /// </summary>
        private int _zoneRefreshVersion;

        #endregion

        #region Commands declaration

        /// <summary>
        /// Assigned once in the constructor. The private setters keep the view from swapping them
        /// out.
        /// </summary>
        public ICommand StartStreetParkingCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Registers both commands. The start command's can-execute delegate reads IsBusy, so the
        /// IsBusy setter must raise can-execute whenever the value changes.
        /// </summary>
        public StreetParkingZoneProfileViewModel(
            INavigationService navigationService,
            IStreetParkingService streetParkingService,
            IProfileService profileService,
            IDialogService dialogService,
            IDialer dialerService)
        {
            _navigationService = navigationService;
            _streetParkingService = streetParkingService;
            _profileService = profileService;
            _dialogService = dialogService;
            _dialerService = dialerService;

            // The collection is created here, not in Init, so the view can bind CarList before
            // Init runs.
            _carList = new ObservableCollection<Car>();

            // The command parameter is the help section name, which HelpAction passes on to build
            // the help URL.
            HelpCommand = new RelayCommand<string>(HelpAction);
            // The button disables itself while IsBusy is true. StartStreetParkingAction still
            // checks IsBusy itself, in case the command runs before the view has read the new
            // can-execute state.
            StartStreetParkingCommand = new RelayCommand(StartStreetParkingAction, () => !IsBusy);
        }

        #endregion

        #region Properties

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // Set returns true only when the value changes, so can-execute is raised once per
                // real transition, not on every assignment.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    StartStreetParkingCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public bool IsProgressBarVisible
        {
            get { return _isProgressBarVisible; }
            private set { Set(() => IsProgressBarVisible, ref _isProgressBarVisible, value); }
        }

        public StreetParkingZoneModel ZoneProfile
        {
            get { return _zoneProfile; }
            set { Set(() => ZoneProfile, ref _zoneProfile, value); }
        }

        /// <summary>
        /// Computed on each read from the current car. With no car selected it falls back to the
        /// generic car label.
        /// </summary>
        public string CarType
        {
            get
            {
                // The CurrentCar setter raises CarType, so bindings to this property update when
                // the car changes.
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

        public bool HasCar
        {
            get { return _hasCar; }
            set { Set(() => HasCar, ref _hasCar, value); }
        }

        #region Time

        public string OperationStartDateText
        {
            get { return _operationStartDateText; }
            set
            {
                if (Set(() => OperationStartDateText, ref _operationStartDateText, value))
                {
                    // HasOperationInformation depends on both texts, so each setter tells bindings
                    // to read it again.
                    RaisePropertyChanged(() => HasOperationInformation);
                }
            }
        }

        public string OperationEndDateText
        {
            get { return _operationEndDateText; }
            set
            {
                if (Set(() => OperationEndDateText, ref _operationEndDateText, value))
                {
                    RaisePropertyChanged(() => HasOperationInformation);
                }
            }
        }

        /// <summary>
        /// True when at least one of the two operation texts has non-blank content. When Init finds
        /// both DTO values missing, it sets both texts to null and this becomes false.
        /// </summary>
        public bool HasOperationInformation
        {
            get
            {
                return !String.IsNullOrWhiteSpace(OperationStartDateText) || !String.IsNullOrWhiteSpace(OperationEndDateText);
            }
        }

        #endregion

        #region Pricing

        public string ZonePricingInfoText
        {
            get { return _zonePricingInfoText; }
            set { Set(() => ZonePricingInfoText, ref _zonePricingInfoText, value); }
        }

        public string MaxParkingLengthText
        {
            get { return _maxParkingLengthText; }
            set { Set(() => MaxParkingLengthText, ref _maxParkingLengthText, value); }
        }

        public bool IsAutomaticRenewal
        {
            get { return _isAutomaticRenewal; }
            set
            {
                // Turning renewal off also clears the next-day flag. The confirmation reads the
                // next-day flag only while renewal is on.
                if (Set(() => IsAutomaticRenewal, ref _isAutomaticRenewal, value))
                {
                    // Reset automatic renewal next day
                    if (!value)
                    {
                        IsAutomaticRenewalNextDay = false;
                    }
                }
            }
        }

        public bool IsAutomaticRenewalNextDay
        {
            get { return _isAutomaticRenewalNextDay; }
            set { Set(() => IsAutomaticRenewalNextDay, ref _isAutomaticRenewalNextDay, value); }
        }

        #endregion

        public bool IsStartable
        {
            get { return _isStartable; }
            set { Set(() => IsStartable, ref _isStartable, value); }
        }

        #region Car

        public ObservableCollection<Car> CarList
        {
            get { return _carList; }
            set { Set(() => CarList, ref _carList, value); }
        }

        public Car CurrentCar
        {
            get { return _currentCar; }
            set
            {
                // CarType is derived from _currentCar, so it is raised only when the car really
                // changes.
                if (Set(() => CurrentCar, ref _currentCar, value))
                {
                    RaisePropertyChanged(() => CarType);

                    // Assignments made during Init are skipped here. Otherwise setting the initial
                    // car would send an extra request before Init finishes.
                    if (!_isInitInProgress)
                    {
                        // The refresh is not awaited, so the setter returns before it finishes.
                        // ZoneProfile is replaced later on the caller's context, and errors are
                        // recorded inside UpdateZoneDetailsAsync.
                        _ = UpdateZoneDetailsAsync();
                    }
                }
            }
        }

        #endregion

        #region Payment

        public bool IsCostBearedByCompany
        {
            get { return _isCostBearedByCompany; }
            set { Set(() => IsCostBearedByCompany, ref _isCostBearedByCompany, value); }
        }

        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                if (Set(() => CompanyName, ref _companyName, value))
                {
                    // The label text is built from CompanyName, so it must be raised again when
                    // the name changes.
                    RaisePropertyChanged(() => UseCompanyCreditLabelText);
                }
            }
        }

        public string UseCompanyCreditLabelText
        {
            // Formats and upper-cases on every read. A null CompanyName is formatted as an empty
            // string by String.Format.
            get { return String.Format(TalsaliaResources.ProfilePaymentCompanyCreditLabel, CompanyName).ToUpperInvariant(); }
        }

        #endregion

        #region Ongoing parking notification

        public double SliderValue
        {
            get { return _sliderValue; }
            set
            {
                if (Set(() => SliderValue, ref _sliderValue, value))
                {
                    // Exactly 110 switches to a chosen reminder date. The date defaults to today,
                    // and the time to the current time plus 15 minutes. At 23:50 the time becomes
                    // a TimeSpan of 24:05, and ReminderDateTime adds 1445 minutes to today's
                    // midnight, giving 00:05 the next day.
                    if (SliderValue == 110d)
                    {
                        ReminderDateEnabled = true;

                        // Fill in with current date and time plus some defaults
                        ReminderDate = DateTime.Now;
                        ReminderTime = DateTime.Now.TimeOfDay.Add(TimeSpan.FromMinutes(15));
                    }
                    else
                    {
                        // Any other slider value turns the date pickers off and clears the date,
                        // so ReminderDateTime becomes null.
                        ReminderDateEnabled = false;
                        ReminderDate = null;
                    }
                }
            }
        }

        public bool ReminderDateEnabled
        {
            get { return _reminderDateEnabled; }
            set { Set(() => ReminderDateEnabled, ref _reminderDateEnabled, value); }
        }

        public DateTime ReminderMinimumDate
        {
            // Read again on each access, so the picker's lower bound moves with the clock.
            get { return DateTime.Now.Date; }
        }

        public DateTime ReminderMaximumDate
        {
            get
            {
                // The allowed range is today through three days later, both counted from midnight.
                // Because of this, the 15-minute default time can land past the last allowed day
                // only when the date is already at the maximum.
                DateTime today = DateTime.Now.Date;
                return today.AddDays(3);
            }
        }

        public DateTime? ReminderDate
        {
            get { return _reminderDate; }
            set
            {
                if (Set(() => ReminderDate, ref _reminderDate, value))
                {
                    // ReminderDateTime combines date and time, so a change to either one raises
                    // it.
                    RaisePropertyChanged(() => ReminderDateTime);
                }
            }
        }

        public TimeSpan ReminderTime
        {
            get { return _reminderTime; }
            set
            {
                if (Set(() => ReminderTime, ref _reminderTime, value))
                {
                    RaisePropertyChanged(() => ReminderDateTime);
                }
            }
        }

        public DateTime? ReminderDateTime
        {
            get
            {
                // Adds the time-of-day minutes to the date's midnight. For example, 14:30 adds 870
                // minutes. With no date the result is null, whatever ReminderTime holds.
                return
                    ReminderDate.HasValue ?
                    new DateTime?(ReminderDate.Value.Date.AddMinutes(ReminderTime.TotalMinutes)) :
                    null;
            }
        }

        #endregion

        #endregion

        #region Private methods

        /// <summary>
        /// Asks the service for the zone profile that matches the current car's type and, on
        /// success, replaces ZoneProfile. Only ZoneProfile is replaced; the operation, pricing and
        /// max-length texts set by Init keep their values.
        /// </summary>
        private async Task UpdateZoneDetailsAsync()
        {
            try
            {
                // The version is taken before the await. If another car change starts a newer
                // refresh while this one waits, the check below drops this older reply.
                int version = ++_zoneRefreshVersion;
                var result = await _streetParkingService.GetParkingZoneProfileAsync(
                    Settings.SessionTicket,
                    ZoneProfile.ZoneCode,
                    CurrentCar.CarType);

                // A null reply, a stale reply or an unsuccessful reply leaves ZoneProfile
                // unchanged, and the user sees no message.
                if (result != null && version == _zoneRefreshVersion)
                {
                    if (result.IsSuccessful)
                    {
                        ZoneProfile = new StreetParkingZoneModel(result.ZoneInfo.ZoneProfile);
                    }
                }
            }
            catch (Exception ex)
            {
                // The CurrentCar setter discards this task, so errors are recorded here and not
                // rethrown.
                Crashes.TrackError(ex);
            }
        }

        #endregion

        #region INavigable Implementation

        /// <summary>
        /// Loads the screen state from the DTO in a fixed order. ZoneProfile is set first because
        /// later steps read it, and the car is set while _isInitInProgress is true.
        /// </summary>
        public void Init(StreetParkingZoneInfoDto dto)
        {
            try
            {
                // Cleared in the finally block, so a failure partway through does not leave car
                // changes without their refresh.
                _isInitInProgress = true;

                // The model wraps the DTO's zone profile. The max-length checks below read the
                // model, while the operation times and fixed-ticket flag are read straight from
                // the DTO.
                ZoneProfile = new StreetParkingZoneModel(dto.ZoneProfile);

                // Updating operation times
                if (dto.ZoneProfile.OperationStart.HasValue)
                {
                    OperationStartDateText = DateToCustomStringConverter.DateTimeToString(dto.ZoneProfile.OperationStart, false);
                }
                else
                {
                    // Set to null explicitly, so a value from an earlier Init does not remain on
                    // screen.
                    OperationStartDateText = null;
                }

                if (dto.ZoneProfile.OperationEnd.HasValue)
                {
                    OperationEndDateText = DateToCustomStringConverter.DateTimeToString(dto.ZoneProfile.OperationEnd, false);
                }
                else
                {
                    OperationEndDateText = null;
                }

                // Updating pricing info
                if (dto.ZoneProfile.IsFixTicketZone)
                {
                    // The label only tells a fixed ticket price apart from an hourly one. Actual
                    // amounts are not formatted here.
                    ZonePricingInfoText = TalsaliaResources.StreetParkingFixPriceLabelText;
                }
                else
                {
                    ZonePricingInfoText = TalsaliaResources.StreetParkingHourlyPriceLabelText;
                }

                // Updating max parking length
                if (ZoneProfile.HasMaxParkingLength)
                {
                    // Uses the model's own formatted text when it has a limit. Otherwise the label
                    // shows the unlimited wording.
                    MaxParkingLengthText = ZoneProfile.MaxParkingLengthText;
                }
                else
                {
                    MaxParkingLengthText = TalsaliaResources.StreetParkingMaxParkingLengthUnlimitedText;
                }

                // Updating parking start
                IsStartable = dto.IsStartable;

                // Updating car
                if (dto.AvailableCars != null && dto.AvailableCars.Count > 0)
                {
                    // Each DTO car is copied into a new Car and appended to the existing
                    // collection.
                    foreach (var car in dto.AvailableCars)
                    {
                        CarList.Add(new Car
                        {
                            CarId = car.CarId,
                            CarType = car.CarType,
                            LicensePlate = car.LicensePlate,
                            LicensePlateCountry = car.LicensePlateCountry
                        });
                    }

                    // Picks the car whose id matches dto.Car. The result is null when none
                    // matches, and SingleOrDefault throws if more than one matches. Because
                    // _isInitInProgress is true, this assignment starts no zone refresh.
                    CurrentCar = CarList.SingleOrDefault(c => c.CarId == dto.Car.CarId);

                    HasCar = true;
                }
                else
                {
                    HasCar = false;
                }

                // Updating payment
                CompanyName = dto.Company?.Name;
                // Company payment is on only when the DTO's payment mode is COMPANY. Any other
                // mode leaves bank-card payment selected.
                IsCostBearedByCompany = (dto.PaymentMode == PaymentMode.COMPANY);
            }
            finally
            {
                _isInitInProgress = false;
            }
        }

        #endregion

        #region Command Actions

        /// <summary>
        /// Async void, as a command handler, so every failure is caught inside. An exception
        /// escaping an async void method would be raised on the synchronization context.
        /// </summary>
        private async void HelpAction(string helpSection)
        {
            Analytics.TrackEvent($"StreetParkingZoneProfile.HelpOptions");

            try
            {
                // Resetting first makes the locator hand out a fresh HelpViewModel, so no URL is
                // left over from an earlier help page.
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                var vm = SimpleIoc.Default.GetInstance<HelpViewModel>();

                // The URL depends on the user's language and the section passed in as the command
                // parameter.
                string helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, helpSection);
                vm.Url = helpUrl;

                // Url is set before the push, so the help page sees it as soon as it appears.
                await _navigationService.PushModalAndWrapAsync("HelpPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Runs the whole start flow: login, confirmation, service call, then navigation or error
        /// handling. IsBusy stays set for the whole flow, and the finally block clears both flags
        /// on every path.
        /// </summary>
        private async void StartStreetParkingAction()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Tries automatic login only when the user is not already logged in. If both fail,
                // the flow ends with the register-first message.
                bool isLoggedIn = await App.IsLoggedInAsync();
                if (!isLoggedIn)
                    isLoggedIn = await App.AutoLoginAsync();

                if (isLoggedIn)
                {
                    Analytics.TrackEvent($"StreetParkingZoneProfile.StartParking", new Dictionary<string, string> { { "ZoneCode", ZoneProfile.ZoneCode } });

                    string confirmation = GetStartConfirmationMessage();
                    // The returned bool decides whether parking starts. The callback is empty
                    // because the await already gives the answer.
                    var confirmed = await _dialogService.ShowMessage(
                        confirmation,
                        TalsaliaResources.ConfirmationText,
                        "OK",
                        TalsaliaResources.CancelButtonText.ToUpperInvariant(),
                        (c) => { });
                    if (confirmed)
                    {
                        IsProgressBarVisible = true;

                        // With the slider mapping, at most one reminder argument is non-null:
                        // minutes for 32.5, 55 and 77.5, and a date-time only for 110.
                        var startParkingResult = await _streetParkingService.StartParkingAsync(
                            Settings.SessionTicket,
                            ZoneProfile.ZoneCode,
                            IsAutomaticRenewal,
                            IsAutomaticRenewalNextDay,
                            CurrentCar?.CarId,
                            IsCostBearedByCompany ? PaymentMode.COMPANY : PaymentMode.BANK_CARD,
                            GetOngoingReminderMinutes(),
                            GetOngoingReminderDateTime());

                        if (startParkingResult != null)
                        {
                            if (startParkingResult.IsSuccessful)
                            {
                                // IsBusy is cleared before navigating away, so the command is
                                // enabled again before the page is left.
                                IsBusy = false;
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    await Task.Delay(100);    // Needed for IOS calling PopToRootAsync while running PopAsync
                                }
                                await _navigationService.PopToRootAsync();
                            }
                            else
                            {
                                // IsBusy is cleared before the error dialogs. This lets the
                                // OpenSettingsPayment callbacks pass their own IsBusy check.
                                IsBusy = false;

                                switch (startParkingResult.ErrorCode)
                                {
                                    // A negative balance offers to open payment settings. The
                                    // localized server message and the question are joined with a
                                    // single space.
                                    case "error_balance_negative":
                                        {
                                            string message = String.Format("{0} {1}",
                                                ServerErrorMessages.GetLocalizedMessage(startParkingResult.ErrorCode),
                                                TalsaliaResources.WouldYouLikeToPayOutYourDebtText);

                                            await _dialogService.ShowMessage(
                                                message,
                                                TalsaliaResources.StreetParkingStartFailedMessageText,
                                                TalsaliaResources.YesText.ToUpperInvariant(),
                                                TalsaliaResources.NoText.ToUpperInvariant(),
                                                async (c) =>
                                                {
                                                    // c is true when the user picks Yes. No does nothing
                                                    // and the user stays on this page.
                                                    if (c)
                                                    {
                                                        // Pay out debt
                                                        await OpenSettingsPayment();
                                                    }
                                                });
                                        }
                                        break;

                                    // An expired card and a missing card share one branch that
                                    // offers to add a card in payment settings.
                                    case "error_bankcard_expired":
                                    case "error_no_bankcard":
                                        {
                                            string message = String.Format("{0} {1}",
                                                ServerErrorMessages.GetLocalizedMessage(startParkingResult.ErrorCode),
                                                TalsaliaResources.WouldYouLikeToAddANewBankCardText);

                                            await _dialogService.ShowMessage(
                                                message,
                                                TalsaliaResources.StreetParkingStartFailedMessageText,
                                                TalsaliaResources.YesText.ToUpperInvariant(),
                                                TalsaliaResources.NoText.ToUpperInvariant(),
                                                async (c) =>
                                                {
                                                    if (c)
                                                    {
                                                        // Add new bankcard
                                                        await OpenSettingsPayment();
                                                    }
                                                });
                                        }
                                        break;

                                    // A rejected reminder date only shows the error and stays on
                                    // the page, so the user can change the reminder and try again.
                                    case "error_street_parking_ongoing_notification_invalid_date":
                                        {
                                            await _dialogService.ShowError(
                                                ServerErrorMessages.GetLocalizedMessage(startParkingResult.ErrorCode),
                                                TalsaliaResources.StreetParkingStartFailedMessageText,
                                                "OK",
                                                null);
                                        }
                                        break;

                                    // For any other code, closing the error pops this page and
                                    // asks the map to reload its pins or zones.
                                    default:
                                        await _dialogService.ShowError(
                                            ServerErrorMessages.GetLocalizedMessage(startParkingResult.ErrorCode),
                                            TalsaliaResources.StreetParkingStartFailedMessageText,
                                            "OK",
                                            async () =>
                                            {
                                                await _navigationService.PopAsync();
                                                MessagingCenter.Send(new InitMapMessage() { RefreshPinsOrZones = true }, "InitMap");
                                            });
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // A null result means no reply was received. The dialog's first button
                            // offers a call to customer service.
                            confirmed = await _dialogService.ShowMessage(
                                ServerErrorMessages.GetLocalizedMessage("error_unknown"),
                                TalsaliaResources.StreetParkingStartFailedMessageText,
                                TalsaliaResources.HelpOptionCallAsButtonText,
                                TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                                (c) => { });

                            if (confirmed)
                            {
                                // A dialer failure is recorded here, so the rest of the flow still
                                // ends normally.
                                try
                                {
                                    _dialerService.Dial(Settings.CustomerServicePhoneNumber);
                                }
                                catch (Exception ex)
                                {
                                    Crashes.TrackError(ex);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reached when neither existing nor automatic login succeeded.
                    await _dialogService.ShowError(
                        TalsaliaResources.PleaseRegisterFirstMessage,
                        TalsaliaResources.LoginNeeded,
                        "OK",
                        () => { });
                }
            }
            catch (Exception ex)
            {
                // Every failure in the flow is recorded, and the user gets no further message.
                Crashes.TrackError(ex);
            }
            finally
            {
                // These run on every path, including early success and errors, so the button and
                // progress bar cannot stay locked.
                IsBusy = false;
                IsProgressBarVisible = false;
            }
        }

        /// <summary>
        /// Builds the confirmation text from up to four parts separated by blank lines: a future
        /// start time, the zone and car line, the limit and renewal line, and company payment. For
        /// example, a zone with a maximum length and renewal on gives the zone line, a blank line,
        /// then the max-length text, a space and the renewal text.
        /// </summary>
        private string GetStartConfirmationMessage()
        {
            string finalConfirmationMessage = String.Empty;

            // The start-time part appears only when the zone's operation starts later than now. A
            // null start skips it.
            if (ZoneProfile.OperationStart != null && ZoneProfile.OperationStart > DateTime.Now)
            {
                finalConfirmationMessage += String.Format(
                    TalsaliaResources.StartStreetParkingConfirmationStartTimeText,
                    OperationStartDateText);

                finalConfirmationMessage += Environment.NewLine + Environment.NewLine;
            }

            // Always present. A null CurrentCar formats its display name as an empty string.
            finalConfirmationMessage +=
                String.Format(
                    TalsaliaResources.StartStreetParkingConfirmationText,
                    ZoneProfile.ZoneCode,
                    CurrentCar?.DisplayName);

            // One separator serves both the max-length and renewal parts, so they share a single
            // line.
            if (ZoneProfile.HasMaxParkingLength || IsAutomaticRenewal)
            {
                finalConfirmationMessage += Environment.NewLine + Environment.NewLine;

                if (ZoneProfile.HasMaxParkingLength)
                {
                    // The trailing space separates the max-length text from any renewal text that
                    // follows.
                    finalConfirmationMessage +=
                        String.Format(
                            TalsaliaResources.StartStreetParkingConfirmationMaxLengthText,
                            ZoneProfile.MaxParkingLength) + " ";
                }

                if (IsAutomaticRenewal)
                {
                    // The next-day wording replaces the plain renewal wording; the two texts are
                    // never added together.
                    if (IsAutomaticRenewalNextDay)
                    {
                        finalConfirmationMessage +=
                            TalsaliaResources.StartStreetParkingConfirmationRenewalNextDayText;
                    }
                    else
                    {
                        finalConfirmationMessage +=
                            TalsaliaResources.StartStreetParkingConfirmationRenewalText;
                    }
                }
            }

            // The company part names the company the cost is charged to.
            if (IsCostBearedByCompany)
            {
                finalConfirmationMessage += Environment.NewLine + Environment.NewLine;

                finalConfirmationMessage +=
                    String.Format(
                        TalsaliaResources.StartStreetParkingConfirmationCostBearerCompany,
                        CompanyName);
            }

            return finalConfirmationMessage;
        }

        /// <summary>
        /// Loads the profile's payment data and opens the payment settings page with it. It returns
        /// early while IsBusy is true, and a null reply navigates nowhere.
        /// </summary>
        private async Task OpenSettingsPayment()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                var payment = await _profileService.GetProfilePaymentAsync(Settings.SessionTicket);
                if (payment != null)
                {
                    var model = new ProfilePaymentModel(payment);

                    // Resetting gives a fresh SettingsPaymentsViewModel, and PaymentData is
                    // assigned before the push so the page opens with the loaded data.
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
                // IsBusy is cleared whether the navigation succeeded, found no data or failed.
                IsBusy = false;
            }
        }

        #endregion

        #region Ongoing parking notification

        /// <summary>
        /// Maps exact slider positions to reminder minutes: 32.5 gives 30, 55 gives 60 and 77.5
        /// gives 90. The comparison is exact double equality, so any other value, including 0 and
        /// 110, gives null.
        /// </summary>
        public int? GetOngoingReminderMinutes()
        {
            if (SliderValue == 32.5)
                return 30;
            else if (SliderValue == 55d)
                return 60;
            else if (SliderValue == 77.5)
                return 90;
            else
                return null;
        }

        /// <summary>
        /// Returns the chosen date and time only at the 110 position. At any other position the
        /// result is null, even if ReminderDate still holds a value.
        /// </summary>
        public DateTime? GetOngoingReminderDateTime()
        {
            return
                SliderValue == 110d ?
                ReminderDateTime :
                null;
        }

        #endregion

        /// <summary>
        /// Activate and Deactivate do nothing; this view model keeps no per-visit state to set up
        /// or release.
        /// </summary>
        public void Activate() { }

        public void Deactivate() { }
    }
}
