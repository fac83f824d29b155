/*
 * Backs a modal form where the user chooses between an open-ended parking search and a reservation
 * with a start and an end, then writes that choice into the shared SearchOnMapViewModel. Start and
 * end are picked as minute offsets. An offset of 0 means "now" and 99 switches to separate custom
 * date and time fields. Changing an option recomputes the custom values, and changing any date or
 * time part refreshes the display labels and re-runs ValidateForm, which sets ErrorMessage. Init
 * copies an existing time frame and service list into the form. DoSearchAction validates again,
 * fills the map view model's time frame and services, closes the modal and sends an InitMap
 * message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Interface;
using Plugin.Settings;
using GalaSoft.MvvmLight.Ioc;
using System.Linq;
using Xamarin.Forms;

namespace Talsalia.ViewModel
{
    public class ParkingSearchParametersViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;

        private bool _isBusy;
        /// <summary>
        /// Minutes from now until parking starts, or NOW_IN_MINS to start now, or OTHER_IN_MINS to
        /// use CustomStartDate and CustomStartTime.
        /// </summary>
        private int _selectedStartOption;
        /// <summary>
        /// Parking duration in minutes after the start, or OTHER_IN_MINS to use CustomEndDate and
        /// CustomEndTime.
        /// </summary>
        private int _selectedEndOption;
        private bool _isCustomStartDateSelected;
        private bool _isCustomEndDateSelected;
        /// <summary>
        /// Only the date part of the custom dates is ever read; the time of day comes from the
        /// matching TimeSpan, combined as Date.Add(Time).
        /// </summary>
        private DateTime _customStartDate;
        private DateTime _minimumStartDate;
        private DateTime _customEndDate;
        private TimeSpan _customStartTime;
        private TimeSpan _customEndTime;
        private string _startDateTimeText;
        private string _endDateTimeText;
        private int _searchMode;
        private Dictionary<int, string> _searchModeList;
        private bool _electricChargerRequired;
        private string _errorMessage;

        public ICommand CancelCommand { get;  private set; }
        public ICommand DoSearchCommand { get; private set; }
        public ICommand SetStartOfParkingCommand { get; private set; }
        public ICommand SetEndOfParkingCommand { get; private set; }
        public ICommand DisplayHelpCommand { get; private set; }

        /// <summary>
        /// Option value compared by equality everywhere to select the custom date and time fields
        /// instead of a minute offset.
        /// </summary>
        public static int OTHER_IN_MINS = 99;
        public static int NOW_IN_MINS = 0;
        /// <summary>
        /// These two values are the keys of SearchModeList and the only values SearchMode is
        /// compared against.
        /// </summary>
        public static int OPEN_ENDED_SEARCH_MODE = 0;
        public static int RESERVATION_SEARCH_MODE = 1;

        public ParkingSearchParametersViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            SearchModeList = new Dictionary<int, string>();
            SearchModeList.Add(OPEN_ENDED_SEARCH_MODE, TalsaliaResources.SearchOptionOpenEndedText);
            SearchModeList.Add(RESERVATION_SEARCH_MODE, TalsaliaResources.SearchOptionReservationText);

            // Both values equal the fields' defaults, so Set reports no change and neither
            // setter's cascade runs here.
            SearchMode = OPEN_ENDED_SEARCH_MODE;
            SelectedStartOption = NOW_IN_MINS;
            // This differs from the default 0, so UpdateEndOption runs and ValidateForm returns
            // true in open-ended mode. The custom dates stay at default(DateTime) until
            // reservation mode is entered.
            SelectedEndOption = 60;
            IsCustomStartDateSelected = false;
            IsCustomEndDateSelected = false;

            CancelCommand = new RelayCommand(CancelAction);
            DoSearchCommand = new RelayCommand(DoSearchAction);

            DisplayHelpCommand = new RelayCommand<string>(DisplayHelpAction);            
            SetStartOfParkingCommand = new RelayCommand<int>(SetStartOfParkingAction);
            SetEndOfParkingCommand = new RelayCommand<int>(SetEndOfParkingAction);
        }


        public bool IsBusy
        {
            get { return _isBusy; }
            private set { Set(() => IsBusy, ref _isBusy, value); }
        }

       
        public int SelectedStartOption
        {
            get { return _selectedStartOption; }
            set
            {
                // Set returns true only on an actual change, so reselecting the same option
                // recomputes nothing.
                if (Set(() => SelectedStartOption, ref _selectedStartOption, value))
                {
                    UpdateStartOption();
                    ValidateForm();
                }
            }
        }

        public int SelectedEndOption
        {
            get { return _selectedEndOption; }
            set
            {
                if (Set(() => SelectedEndOption, ref _selectedEndOption, value))
                {
                    UpdateEndOption();
                    ValidateForm();
                }
            }
        }

        public bool IsCustomStartDateSelected
        {
            get { return _isCustomStartDateSelected; }
            set { Set(() => IsCustomStartDateSelected, ref _isCustomStartDateSelected, value); }
        }

        public bool IsCustomEndDateSelected
        {
            get { return _isCustomEndDateSelected; }
            set { Set(() => IsCustomEndDateSelected, ref _isCustomEndDateSelected, value); }
        }

        public DateTime CustomStartDate
        {
            get { return _customStartDate; }
            set
            {
                // Each date or time part is set on its own, so validation runs after every single
                // part. For example, when UpdateStartOption sets the date before the time,
                // ErrorMessage can briefly reflect a half-updated start.
                if (Set(() => CustomStartDate, ref _customStartDate, value))
                {
                    UpdateDateTimeLabels();
                    ValidateForm();
                }
            }
        }

        public DateTime MinimumStartDate
        {
            get { return _minimumStartDate; }
            set { Set(() => MinimumStartDate, ref _minimumStartDate, value); }
        }
        
        public DateTime CustomEndDate
        {
            get { return _customEndDate; }
            set
            {
                if (Set(() => CustomEndDate, ref _customEndDate, value))
                {
                    UpdateDateTimeLabels();
                    ValidateForm();
                }
            }
        }

        public TimeSpan CustomStartTime
        {
            get { return _customStartTime; }
            set
            {
                if (Set(() => CustomStartTime, ref _customStartTime, value))
                {
                    UpdateDateTimeLabels();
                    ValidateForm();
                }
            }
        }
        
        public TimeSpan CustomEndTime
        {
            get { return _customEndTime; }
            set
            {
                if (Set(() => CustomEndTime, ref _customEndTime, value))
                {
                    UpdateDateTimeLabels(); 
                    ValidateForm();
                }
            }
        }

        public bool ElectricChargerRequired
        {
            get { return _electricChargerRequired; }
            set { Set(() => ElectricChargerRequired, ref _electricChargerRequired, value); }
        }

        public string StartDateTimeText
        {
            get { return _startDateTimeText; }
            set { Set(() => StartDateTimeText, ref _startDateTimeText, value); }
        }

        public string EndDateTimeText
        {
            get { return _endDateTimeText; }
            set { Set(() => EndDateTimeText, ref _endDateTimeText, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { Set(() => ErrorMessage, ref _errorMessage, value); }
        }

        public int SearchMode
        {
            get { return _searchMode; }
            set
            {
                if (Set(() => SearchMode, ref _searchMode, value))
                {
                    RaisePropertyChanged(() => IsReservationEnabled);

                    // Only entering reservation mode refreshes the custom values and labels.
                    // Switching back to open-ended leaves them and ErrorMessage as they were.
                    if (value == RESERVATION_SEARCH_MODE)
                    {
                        // Midnight of today, exposed as the earliest selectable start date.
                        MinimumStartDate = DateTime.Now.Date;
                        UpdateStartOption();
                        UpdateEndOption();
                        UpdateDateTimeLabels();
                    }
                }
            }
        }

        public Dictionary<int, string> SearchModeList
        {
            get { return _searchModeList; }
            set { Set(() => SearchModeList, ref _searchModeList, value); }
        }

        public bool IsReservationEnabled
        {
            get { return SearchMode == RESERVATION_SEARCH_MODE; }
        }

        private async void DisplayHelpAction(string helpSection)
        {
            // The reset comes before GetInstance so that the Url is set on a fresh HelpViewModel
            // instance before HelpPage is pushed.
            ViewModelLocator.ResetViewModel<HelpViewModel>();
            var vm = SimpleIoc.Default.GetInstance<HelpViewModel>();

            var helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, helpSection);

            vm.Url = helpUrl;

            await _navigationService.PushModalAndWrapAsync("HelpPage");
        }

        private void SetStartOfParkingAction(int selectedValue)
        {
            // The selected value is ignored; the bound option properties already hold the choice,
            // so this only refreshes the labels.
            UpdateDateTimeLabels();
        }

        private void SetEndOfParkingAction(int selectedValue)
        {
            UpdateDateTimeLabels();
        }

        /// <summary>
        /// Keeps the custom start fields equal to the chosen offset so that the labels and
        /// validation can read them. For example, option 30 at 23:50 gives tomorrow's date and a
        /// time of 00:20. Choosing "other" prefills the current moment.
        /// </summary>
        private void UpdateStartOption()
        {
            if (SelectedStartOption == NOW_IN_MINS)
            {
                IsCustomStartDateSelected = false;
            }
            else
            {
                var now = DateTime.Now;

                if (SelectedStartOption == OTHER_IN_MINS)
                {
                    CustomStartDate = now;
                    CustomStartTime = now.TimeOfDay;

                    IsCustomStartDateSelected = true;
                }
                else
                {
                    var selectedStartTime = now.AddMinutes(SelectedStartOption);

                    CustomStartDate = selectedStartTime.Date;
                    CustomStartTime = selectedStartTime.TimeOfDay;

                    IsCustomStartDateSelected = false;
                }
            }
        }

        private void UpdateEndOption()
        {
            // A custom end is prefilled one hour after the start, using either now or the custom
            // start. For example, a start of 09:15 gives an end of 10:15. Fixed durations leave
            // the custom end fields untouched.
            if (SelectedEndOption == OTHER_IN_MINS)
            {
                // For an offset start, CustomStartDate and CustomStartTime already hold the time
                // computed by UpdateStartOption.
                var date = SelectedStartOption == NOW_IN_MINS ? DateTime.Now : CustomStartDate.Date.Add(CustomStartTime);
                date = date.AddHours(1);
                
                CustomEndDate = date;
                CustomEndTime = date.TimeOfDay;

                IsCustomEndDateSelected = true;
            }
            else
            {
                IsCustomEndDateSelected = false;
            }
        }

        private void CancelAction()
        {
            // Closes without writing anything back, so the map view model keeps its previous
            // search settings.
            _navigationService.PopModalAsync();
        }

        private async void DoSearchAction()
        {
            // The IsBusy guard stops a second tap from running the search while one is in
            // progress; the finally block always clears it.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // When validation fails, nothing is written and the modal stays open with
                // ErrorMessage explaining why.
                if (ValidateForm())
                {
                    // Writes go directly into the container's shared instance, so its TimeFrame
                    // and RequiredServices change in place.
                    var vm = SimpleIoc.Default.GetInstance<SearchOnMapViewModel>();

                    if (IsReservationEnabled)
                    {
                        vm.TimeFrame.IsOpenEndedParking = false;

                        if (SelectedStartOption == NOW_IN_MINS)
                        {
                            // A null StartDate stands for "now"; Init reads it back the same way.
                            vm.TimeFrame.StartDate = null;
                        }
                        else
                        {
                            if (SelectedStartOption == OTHER_IN_MINS)
                            {
                                vm.TimeFrame.StartDate = CustomStartDate.Date.Add(CustomStartTime);
                            }
                            else
                            {
                                // The offset is reapplied to the current clock, not taken from
                                // CustomStartDate. For example, choosing 30 at 14:10 and searching
                                // at 14:12 gives a start of 14:42.
                                vm.TimeFrame.StartDate = DateTime.Now.AddMinutes(SelectedStartOption);
                            }
                        }

                        // Exactly one of EndDate and Duration is set here. Init depends on this,
                        // because it reads Duration.Value whenever EndDate is null.
                        if (SelectedEndOption == OTHER_IN_MINS)
                        {
                            vm.TimeFrame.EndDate = CustomEndDate.Date.Add(CustomEndTime);
                            vm.TimeFrame.Duration = null;
                        }
                        else
                        {
                            vm.TimeFrame.EndDate = null;
                            // Minutes beyond 59 roll over into hours, so 90 becomes 1:30:00.
                            vm.TimeFrame.Duration = new TimeSpan(0, SelectedEndOption, 0);
                        }
                        
                    }
                    else
                    {
                        // Only the flag changes; any earlier start, end or duration values stay on
                        // the time frame.
                        vm.TimeFrame.IsOpenEndedParking = true;
                    }


                    if (ElectricChargerRequired)
                    {
                        // The Contains check keeps the code from being added twice.
                        if (!vm.RequiredServices.Contains((int)SearchServiceType.ElectricChargerRequired))
                        {
                            vm.RequiredServices.Add((int)SearchServiceType.ElectricChargerRequired);
                        }

                        vm.ElectricChargerFilterImage = "charge_icon_active.png";
                    }
                    else
                    {
                        if (vm.RequiredServices.Contains((int)SearchServiceType.ElectricChargerRequired))
                        {
                            vm.RequiredServices.Remove((int)SearchServiceType.ElectricChargerRequired);
                        }

                        vm.ElectricChargerFilterImage = "charge_icon.png";
                    }

                    // close the view, and refresh the pins/zones on the map
                    await _navigationService.PopModalAsync();
                    // The modal is closed first, then the map is asked to refresh its pins or
                    // zones and reset zoom without relocating the user.
                    MessagingCenter.Send(new InitMapMessage() { LocalizeUser = false, RefreshPinsOrZones = true, ResetZoom = true }, "InitMap");
                }
            }
            catch (Exception ex)
            {
                // Errors are only reported to App Center. Nothing is shown to the user, and the
                // modal may stay open.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Both arguments must be non-null. When the frame is not open-ended and has no EndDate,
        /// Duration must have a value, or .Value throws. A stored start is always absolute, so an
        /// earlier offset start comes back as OTHER_IN_MINS with a fixed date.
        /// </summary>
        public void Init(ParkingTimeFrame timeFrame, List<int> requiredServices)
        {
            if (timeFrame.IsOpenEndedParking)
            {
                SearchMode = OPEN_ENDED_SEARCH_MODE;
            }
            else
            {
                // Entering reservation mode first runs UpdateStartOption and UpdateEndOption with
                // the current selections. The lines below then overwrite those values.
                SearchMode = RESERVATION_SEARCH_MODE;

                if (timeFrame.StartDate.HasValue)
                {
                    // This setter prefills the current moment through UpdateStartOption. The next
                    // two lines replace that with the stored start.
                    SelectedStartOption = OTHER_IN_MINS;
                    CustomStartDate = timeFrame.StartDate.Value;
                    CustomStartTime = timeFrame.StartDate.Value.TimeOfDay;
                    IsCustomStartDateSelected = true;
                }
                else
                {
                    SelectedStartOption = NOW_IN_MINS;
                    IsCustomStartDateSelected = false;
                }

                if (timeFrame.EndDate.HasValue)
                {
                    SelectedEndOption = OTHER_IN_MINS;
                    CustomEndDate = timeFrame.EndDate.Value;
                    CustomEndTime = timeFrame.EndDate.Value.TimeOfDay;
                    IsCustomEndDateSelected = true;
                }
                else
                {
                    // Fractional minutes are truncated; for example, a two-hour duration becomes
                    // option 120.
                    SelectedEndOption = (int)timeFrame.Duration.Value.TotalMinutes;
                    IsCustomEndDateSelected = false;
                }

                MinimumStartDate = DateTime.Now.Date;

                UpdateDateTimeLabels();
            }

            // This runs in both modes, so the charger flag always mirrors the current service
            // list.
            ElectricChargerRequired = requiredServices.Contains((int)SearchServiceType.ElectricChargerRequired);
        }

        private void UpdateDateTimeLabels()
        {
            // For a "now" start, the end label is computed from this moment, so it ages until the
            // labels are next refreshed.
            var now = DateTime.Now;

            if (SelectedStartOption == NOW_IN_MINS)
            {
                StartDateTimeText = TalsaliaResources.NowText;
            }
            else
            {
              StartDateTimeText = DateToCustomStringConverter.DateTimeToString(CustomStartDate.Date.Add(CustomStartTime), true);
            }

            if (SelectedEndOption == OTHER_IN_MINS)
            {
                EndDateTimeText = DateToCustomStringConverter.DateTimeToString(CustomEndDate.Date.Add(CustomEndTime), true);
            }
            else
            {
                if (SelectedStartOption == NOW_IN_MINS)
                {
                    var endTime = now.AddMinutes(SelectedEndOption);
                    EndDateTimeText = DateToCustomStringConverter.DateTimeToString(endTime, true);
                }
                else
                {
                    // A fixed duration after a custom or offset start is added to the stored
                    // start. For example, 10:00 plus 60 gives 11:00.
                    var endTime = CustomStartDate.Date.Add(CustomStartTime).AddMinutes(SelectedEndOption);
                    EndDateTimeText = DateToCustomStringConverter.DateTimeToString(endTime, true);
                }
            }
        }

        /// <summary>
        /// Open-ended mode is always valid and leaves ErrorMessage unchanged. In reservation mode,
        /// the start and end are rebuilt the same way DoSearchAction does. A non-"now" start more
        /// than a minute in the past fails first, and otherwise the end must be strictly after the
        /// start. A duration of 0 makes them equal and fails.
        /// </summary>
        private bool ValidateForm()
        {
            var retValue = false;

            if (IsReservationEnabled)
            {
                DateTime startTime;
                DateTime endTime;


                if (SelectedStartOption == NOW_IN_MINS)
                {
                    startTime = DateTime.Now;
                }
                else
                {
                    startTime = CustomStartDate.Date.Add(CustomStartTime);
                }

                if (SelectedEndOption == OTHER_IN_MINS)
                {
                    endTime = CustomEndDate.Date.Add(CustomEndTime);
                }
                else
                {
                    if (SelectedStartOption == NOW_IN_MINS)
                    {
                        endTime = DateTime.Now.AddMinutes(SelectedEndOption);
                    }
                    else
                    {
                        endTime = CustomStartDate.Date.Add(CustomStartTime).AddMinutes(SelectedEndOption);
                    }
                }

                // Because of the one-minute tolerance, a custom start of 10:00 still passes at
                // 10:00:30 but fails at 10:01:30. A "now" start skips this check.
                if (SelectedStartOption != NOW_IN_MINS && startTime < DateTime.Now.AddMinutes(-1))
                {
                    retValue = false;
                    ErrorMessage = TalsaliaResources.InvalidStartDateMessage;
                }
                else
                {
                    if (startTime < endTime)
                    {
                        retValue = true;
                        ErrorMessage = string.Empty;
                    }
                    else
                    {
                        retValue = false;
                        ErrorMessage = TalsaliaResources.InvalidStartAndEndDateMessage;
                    }
                }
            }
            else
            {
                retValue = true;
            }

            return retValue;
        }
    }
}
