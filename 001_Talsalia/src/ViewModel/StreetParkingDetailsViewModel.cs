/*
 * Shows the details of a street parking session and closes its page. Init builds the display model
 * from a details DTO and splits the start and end times into separate date and time strings, plus
 * a formatted total duration. CloseCommand asks the navigation service whether the page is modal
 * and pops it the matching way. Activate, called through INavigable, re-raises IsModal so bindings
 * read it again.
 */
namespace Talsalia.ViewModel
{
    using System;
    using System.Windows.Input;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using Microsoft.AppCenter.Crashes;
    using Talsalia.Helpers;
    using Talsalia.Model;
    using Talsalia.Resource;
    using Talsalia.Service.Dto;
    using Talsalia.Service.Interface;
    using Service.Interface;

    public class StreetParkingDetailsViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;

        private bool _isBusy;

        public ICommand CloseCommand { private set; get; }

        private StreetParkingDetailsModel _streetParkingData;
        /// <summary>
        /// The four date and time texts stay null until Init runs.
        /// </summary>
        private string _startDateText = null;
        private string _startTimeText = null;
        private string _endDateText = null;
        private string _endTimeText = null;
        private string _totalParkingTimeText;
        private bool _isAutomaticRenewal;
        private bool _isAutomaticRenewalNextDay;

        public StreetParkingDetailsViewModel(
            INavigationService navigationService)
        {
            _navigationService = navigationService;
            // An empty model is created so bindings have an object before Init replaces it.
            StreetParkingData = new StreetParkingDetailsModel();

            // CloseCommand can run only while IsBusy is false.
            CloseCommand = new RelayCommand(CloseAction, () => !IsBusy, false);
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // Set returns true only when the value changes, and only then is CanExecuteChanged
                // raised, so the close button's enabled state follows the flag.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(CloseCommand);
                }
            }
        }

        public StreetParkingDetailsModel StreetParkingData
        {
            get { return _streetParkingData; }
            private set { Set(() => StreetParkingData, ref _streetParkingData, value); }
        }

        public string StartDateText
        {
            get { return _startDateText; }
            set { Set(() => StartDateText, ref _startDateText, value); }
        }

        public string StartTimeText
        {
            get { return _startTimeText; }
            set { Set(() => StartTimeText, ref _startTimeText, value); }
        }

        public string EndDateText
        {
            get { return _endDateText; }
            set { Set(() => EndDateText, ref _endDateText, value); }
        }

        public string EndTimeText
        {
            get { return _endTimeText; }
            set { Set(() => EndTimeText, ref _endTimeText, value); }
        }

        public string TotalParkingTimeText
        {
            get { return _totalParkingTimeText; }
            set { Set(() => TotalParkingTimeText, ref _totalParkingTimeText, value); }
        }

        /// <summary>
        /// Computed from the navigation stack on every read rather than stored. If the lookup
        /// throws, the error is logged and the page counts as not modal, so CloseAction falls back
        /// to PopAsync.
        /// </summary>
        public bool IsModal
        {
            get
            {
                var isModal = false;

                try
                {
                    isModal = _navigationService.IsModal("StreetParkingDetailsPage");
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                return isModal;
            }
        }

        public bool IsAutomaticRenewal
        {
            get { return _isAutomaticRenewal; }
            set { Set(() => IsAutomaticRenewal, ref _isAutomaticRenewal, value); }
        }

        public bool IsAutomaticRenewalNextDay
        {
            get { return _isAutomaticRenewalNextDay; }
            set { Set(() => IsAutomaticRenewalNextDay, ref _isAutomaticRenewalNextDay, value); }
        }

        private async void CloseAction()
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
            catch (Exception e)
            {
                // Navigation errors are logged and not rethrown.
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Both dto.Start and dto.End must have values, because the duration reads .Value on each,
        /// which throws InvalidOperationException when either is null.
        /// </summary>
        public void Init(StreetParkingDetailsDto dto)
        {
            // A new model replaces the one from the constructor and raises a change for
            // StreetParkingData.
            StreetParkingData = new StreetParkingDetailsModel(dto);

            IsAutomaticRenewal = dto.IsAutomaticRenewal;
            IsAutomaticRenewalNextDay = dto.IsAutomaticRenewalNextDay;

            StartDateText = DateToCustomStringConverter.DateTimeToDateString(dto.Start, true);
            StartTimeText = DateToCustomStringConverter.DateTimeToTimeString(dto.Start);
            EndDateText = DateToCustomStringConverter.DateTimeToDateString(dto.End, true);
            EndTimeText = DateToCustomStringConverter.DateTimeToTimeString(dto.End);

            TotalParkingTimeText = DateDiffFormatter.FormatDateDiff(dto.Start.Value, dto.End.Value);
        }

        public void Activate()
        {
            // IsModal has no backing field, so a change is raised here on each activation to make
            // bindings re-read it.
            RaisePropertyChanged(() => IsModal);
        }

        public void Deactivate()
        {
        }
    }
}
