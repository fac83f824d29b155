/*
 * Turns one ReservationDetailsModel into display texts and exposes commands that act on that
 * booking through the parking service, each call carrying Settings.SessionTicket. Rating,
 * cancelling, starting and map navigation set IsBusy while they run, and the IsBusy setter
 * re-queries every busy-gated command, so the view disables them together. Outcomes are reported
 * through the dialog service. A successful cancellation, or a start on a lot without gates, sends
 * an InitMap message so the map reloads pins and activities. Follow-up pages get their view model
 * reset in the locator, fetched from SimpleIoc and initialized before the page is pushed.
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
    /// Details of a fixed-time booking that is not running: an upcoming one can be cancelled
    /// (its fee is asked first) or started, a finished one can be rated. Init must be called
    /// before the page is shown. After a parking ends the page is shown as a modal.
    /// </summary>
    public class BookingDetailsViewModel : ViewModelBase, INavigable
    {
        readonly INavigationService _navigationService;
        readonly IParkingService _parkingService;
        readonly IDialogService _dialogService;

        /// <summary>
        /// Guards against a second tap while a request runs; only the IsBusy setter writes it, so
        /// command states always follow it.
        /// </summary>
        bool _isBusy;
        /// <summary>
        /// The one booking every text and action reads; Init replaces it, and RateAction writes the
        /// new rating into it.
        /// </summary>
        ReservationDetailsModel _reservationDetails;

        string _plannedStartDateText;
        string _plannedStartTimeText;
        string _plannedEndDateText;
        string _plannedEndTimeText;
        string _startDateText;
        string _startTimeText;
        string _endDateText;
        string _endTimeText;
        string _totalParkingTimeText;

        /// <summary>
        /// False once a rating exists, whether it came with the booking in Init or from a
        /// successful RateAction, so the rating control locks.
        /// </summary>
        bool _isRatingEnabled;
        string _pleaseRateYourParkingText;

        public ICommand HelpCommand { get; private set; }
        public ICommand RateCommand { get; private set; }
        public ICommand NavigateToLotCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand CancelReservationCommand { get; private set; }
        public ICommand StartParkingCommand { get; private set; }

        public BookingDetailsViewModel(
            INavigationService navigationService,
            IParkingService parkingService,
            IDialogService dialogService)
        {
            _navigationService = navigationService;
            _parkingService = parkingService;
            _dialogService = dialogService;

            // The empty model keeps bindings non-null until Init runs.
            _reservationDetails = new ReservationDetailsModel();

            // Help has no CanExecute and stays available while busy.
            HelpCommand = new RelayCommand(HelpAction);
            // The rating value comes as the command parameter.
            RateCommand = new RelayCommand<int>(RateAction, r => !IsBusy);
            NavigateToLotCommand = new RelayCommand(NavigateToLotAction, () => !IsBusy);
            CloseCommand = new RelayCommand(CloseAction, () => !IsBusy);
            // Cancel and start also require an upcoming booking; ReservationData's setter
            // re-queries both when the booking changes.
            CancelReservationCommand = new RelayCommand(CancelReservationAction, () => !IsBusy && IsUpcoming);
            StartParkingCommand = new RelayCommand(StartParkingAction, () => !IsBusy && IsUpcoming);
        }

        #region Properties

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only on a real change, so the commands are re-queried just when
                // the busy state flips.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    RateCommand.RaiseCanExecuteChangedOnCommand();
                    NavigateToLotCommand.RaiseCanExecuteChangedOnCommand();
                    CloseCommand.RaiseCanExecuteChangedOnCommand();
                    CancelReservationCommand.RaiseCanExecuteChangedOnCommand();
                    StartParkingCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public ReservationDetailsModel ReservationData
        {
            get => _reservationDetails;
            private set
            {
                // IsUpcoming is computed from ReservationData and has no field of its own, so its
                // change is announced here together with the two commands that depend on it.
                if (Set(() => ReservationData, ref _reservationDetails, value))
                {
                    RaisePropertyChanged(() => IsUpcoming);
                    CancelReservationCommand.RaiseCanExecuteChangedOnCommand();
                    StartParkingCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        /// <summary>
        /// Booked but neither started, ended nor cancelled: only such a booking can be cancelled
        /// or started.
        /// </summary>
        public bool IsUpcoming =>
            ReservationData != null
            && !ReservationData.Start.HasValue
            && !ReservationData.End.HasValue
            && !ReservationData.CancellationDate.HasValue;

        public string PlannedStartDateText
        {
            get => _plannedStartDateText;
            set => Set(() => PlannedStartDateText, ref _plannedStartDateText, value);
        }

        public string PlannedStartTimeText
        {
            get => _plannedStartTimeText;
            set => Set(() => PlannedStartTimeText, ref _plannedStartTimeText, value);
        }

        public string PlannedEndDateText
        {
            get => _plannedEndDateText;
            set => Set(() => PlannedEndDateText, ref _plannedEndDateText, value);
        }

        public string PlannedEndTimeText
        {
            get => _plannedEndTimeText;
            set => Set(() => PlannedEndTimeText, ref _plannedEndTimeText, value);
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
        /// Read from the navigation service on every access; Activate re-announces it.
        /// </summary>
        public bool IsModal
        {
            get
            {
                var isModal = false;
                try
                {
                    // The lookup by page name can throw; any failure is logged and the page counts
                    // as not modal, so CloseAction falls back to PopAsync.
                    isModal = _navigationService.IsModal("BookingDetailsPage");
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
                return isModal;
            }
        }

        #endregion

        /// <summary>
        /// Fills the display texts from one booking. A start or end that did not happen shows "-".
        /// </summary>
        public void Init(ReservationDetailsModel reservationDetails)
        {
            if (reservationDetails == null)
            {
                // Rejected at once, because every text below and every action reads this model.
                throw new ArgumentNullException(nameof(reservationDetails), "ReservationDetails should not be null!");
            }

            // Set first, so IsUpcoming and the cancel and start commands update before the texts
            // are filled.
            ReservationData = reservationDetails;

            // Planned times are formatted without a null check, unlike the actual start and end
            // below; every date on this page passes true to the date formatter.
            PlannedStartDateText = DateToCustomStringConverter.DateTimeToDateString(reservationDetails.PlannedStart, true);
            PlannedStartTimeText = DateToCustomStringConverter.DateTimeToTimeString(reservationDetails.PlannedStart);
            PlannedEndDateText = DateToCustomStringConverter.DateTimeToDateString(reservationDetails.PlannedEnd, true);
            PlannedEndTimeText = DateToCustomStringConverter.DateTimeToTimeString(reservationDetails.PlannedEnd);

            if (reservationDetails.Start.HasValue)
            {
                StartDateText = DateToCustomStringConverter.DateTimeToDateString(reservationDetails.Start, true);
                StartTimeText = DateToCustomStringConverter.DateTimeToTimeString(reservationDetails.Start);
            }
            else
            {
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

            // A booking that already carries a driver rating shows it read-only; otherwise the
            // driver is invited to rate.
            if (reservationDetails.RatingByDriver.HasValue)
            {
                PleaseRateYourParkingText = TalsaliaResources.YourRatingLabelText;
                IsRatingEnabled = false;
            }
            else
            {
                PleaseRateYourParkingText = TalsaliaResources.PleaseRateYourParkingLabelText;
                IsRatingEnabled = true;
            }

            // The total needs both an actual start and an actual end; a booking that never started
            // or has not ended gets a null total rather than "-".
            if (reservationDetails.Start.HasValue && reservationDetails.End.HasValue)
            {
                TotalParkingTimeText = DateDiffFormatter.FormatDateDiff(reservationDetails.Start.Value, reservationDetails.End.Value);
            }
            else
            {
                TotalParkingTimeText = null;
            }
        }

        #region Actions

        /// <summary>
        /// Closes the way the page was opened, modal or pushed; IsModal is read again at the moment
        /// of closing, not cached.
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
            // Tracked before the busy check, so taps ignored while busy are still counted.
            Analytics.TrackEvent(AppCenterMessages.BookingDetailsRate, new Dictionary<string, string>
            {
                { "ReservationId", ReservationData?.ReservationId.ToString() }
            });

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // rateValue goes to the server as the view passed it; the booking is identified by
                // the ReservationId of the model given to Init.
                var success = await _parkingService.RateReservationAsync(Settings.SessionTicket, ReservationData.ReservationId, rateValue);
                // A failed rating is silent: texts and control stay as they were, so the driver
                // can try again.
                if (success)
                {
                    // Writes into the model object itself, which whoever passed it to Init still
                    // holds, so the rating is visible there too.
                    ReservationData.RatingByDriver = rateValue;
                    PleaseRateYourParkingText = TalsaliaResources.YourRatingLabelText;
                    IsRatingEnabled = false;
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
            Analytics.TrackEvent(AppCenterMessages.BookingDetailsHelp);

            try
            {
                // The help view model is reset and fetched, then given its Url before the page is
                // pushed, so the page finds the Url when it binds.
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                var vm = SimpleIoc.Default.GetInstance<HelpViewModel>();
                vm.Url = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, "BookingDetails");

                await _navigationService.PushModalAndWrapAsync("HelpPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        async void NavigateToLotAction()
        {
            if (IsBusy)
                return;

            try
            {
                // Without an address carrying a geo location nothing happens and IsBusy is never
                // set; GeoLat and GeoLng are read with .Value on the strength of HasGeoLocation.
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
        /// Asks the fee first, so the confirmation tells what cancelling costs, then cancels.
        /// </summary>
        async void CancelReservationAction()
        {
            Analytics.TrackEvent("BookingDetails.Cancel", new Dictionary<string, string>
            {
                { "ReservationId", ReservationData?.ReservationId.ToString() }
            });

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // The fee is fetched first; a failed lookup stops before anything is cancelled,
                // and the finally block clears IsBusy.
                CancellationFeeResultDto fee = await _parkingService.GetCancellationFeeAsync(Settings.SessionTicket, ReservationData.ReservationId);
                if (fee == null || !fee.IsSuccessful)
                {
                    // A missing response falls back to the generic error code, so the dialog still
                    // has a localized text.
                    await _dialogService.ShowError(
                        ServerErrorMessages.GetLocalizedMessage(fee?.ErrorCode ?? "error_unknown"),
                        TalsaliaResources.CancelReservationFailedMessageText,
                        "OK",
                        () => { });
                    return;
                }

                var confirmation = TalsaliaResources.CancelBookingConfirmationText;
                // A fee is mentioned only when it is positive and is formatted with N0: 1500.4
                // shows as "1,500 Ft" in an English culture, while no fee or zero leaves the plain
                // question.
                if (fee.EstimatedPrice.HasValue && fee.EstimatedPrice.Value > 0f)
                {
                    confirmation += $"{Environment.NewLine}{Environment.NewLine}{TalsaliaResources.EstimatedPriceLabelText}: {fee.EstimatedPrice.Value:N0} Ft";
                }

                // Yes and No are shown upper-cased; answering No returns here, and finally clears
                // IsBusy.
                var confirmed = await _dialogService.ShowMessage(
                    confirmation,
                    TalsaliaResources.ConfirmationText,
                    TalsaliaResources.YesText.ToUpperInvariant(),
                    TalsaliaResources.NoText.ToUpperInvariant(),
                    c => { });

                if (!confirmed)
                    return;

                // The actual cancellation; its result decides between a success message with a map
                // refresh and an error dialog.
                ReservationResultDto result = await _parkingService.CancelReservationAsync(Settings.SessionTicket, ReservationData.ReservationId);
                // Busy is cleared before the result dialogs, so the commands are usable again
                // while the outcome is shown.
                IsBusy = false;

                if (result != null && result.IsSuccessful)
                {
                    await _dialogService.ShowMessage(TalsaliaResources.CancelReservationWasSuccessful, TalsaliaResources.InformationText);

                    // The booking leaves the map's activities and the lot's free places change.
                    MessagingCenter.Send(new InitMapMessage
                    {
                        RefreshPinsOrZones = true,
                        RefreshActivities = true
                    }, "InitMap");

                    // CloseAction is async void and not awaited, so this method's finally block
                    // may run before the page has closed.
                    CloseAction();
                }
                else
                {
                    await _dialogService.ShowError(
                        ServerErrorMessages.GetLocalizedMessage(result?.ErrorCode ?? "error_unknown"),
                        TalsaliaResources.CancelReservationFailedMessageText,
                        "OK",
                        () => { });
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
        /// Starts the booked parking. A lot with gates answers with the gates to pick from; one
        /// without starts at once and shows the position.
        /// </summary>
        async void StartParkingAction()
        {
            Analytics.TrackEvent("BookingDetails.StartParking", new Dictionary<string, string>
            {
                { "ReservationId", ReservationData?.ReservationId.ToString() }
            });

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Only the reservation id is sent; the server's answer decides which of the two
                // paths below follows.
                ParkingStartResultDto result = await _parkingService.StartParkingAsync(Settings.SessionTicket, ReservationData.ReservationId);

                if (result != null && result.IsSuccessful)
                {
                    // A non-empty gate list means the lot has gates, and the start is finished on
                    // the gate picker page.
                    if (result.GateIdentifications != null && result.GateIdentifications.Count > 0)
                    {
                        // The booking's own car and payment stand; the gate start needs only the
                        // reservation.
                        ViewModelLocator.ResetViewModel<StartParkingPickGateViewModel>();
                        var vm = SimpleIoc.Default.GetInstance<StartParkingPickGateViewModel>();
                        vm.InitReservation(ReservationData.ReservationId, null, ReservationData.PaymentMode, result.GateIdentifications);

                        // Cleared before navigating so the busy state does not last through the
                        // push; the finally block then changes nothing.
                        IsBusy = false;
                        await _navigationService.PushAsync("StartParkingPickGatePage");
                    }
                    else
                    {
                        ViewModelLocator.ResetViewModel<PositionInfoViewModel>();
                        var vm = SimpleIoc.Default.GetInstance<PositionInfoViewModel>();
                        // The position view model is built from the start result itself, before
                        // its page is pushed.
                        vm.Init(result);

                        IsBusy = false;
                        // On iOS the modal push waits 100 ms; other platforms push at once.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            await Task.Delay(100);
                        }

                        // As after a gate start: the position as a modal over the root page.
                        await _navigationService.PushModalAndWrapAsync("PositionInfoPage");
                        // The position modal is pushed first, then the stack beneath it returns to
                        // its root, so closing the modal lands on the root page.
                        await _navigationService.PopToRootAsync();

                        // The map reloads pins and activities now that the booking is running.
                        MessagingCenter.Send(new InitMapMessage
                        {
                            RefreshPinsOrZones = true,
                            RefreshActivities = true
                        }, "InitMap");
                    }
                }
                else
                {
                    // A missing response uses the generic error code, shown under the
                    // failed-reservation title.
                    await _dialogService.ShowError(
                        ServerErrorMessages.GetLocalizedMessage(result?.ErrorCode ?? "error_unknown"),
                        TalsaliaResources.OpenEndedReservationFailedMessageText,
                        "OK",
                        () => { });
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

        public void Activate()
        {
            // IsModal has no backing field and no change notification of its own, so Activate is
            // what makes bindings read it again.
            RaisePropertyChanged(() => IsModal);
        }

        /// <summary>
        /// Nothing to release when the page goes away.
        /// </summary>
        public void Deactivate()
        {
        }
    }
}
