/*
 * Shows a running street parking session and lets the user finish it, change automatic renewal or
 * turn off its reminder. Init loads a details DTO into StreetParkingData and the display texts
 * while IsInitializing stops the renewal setters from saving. Activate refreshes the time and
 * price at once, then starts two repeating timers; Deactivate and Cleanup stop them. The user
 * actions share the IsBusy flag: finish and disable are ignored while it is set, but renewal saves
 * are deferred until it is cleared. A successful finish, or a price check reporting a stopped but
 * stoppable parking, loads the details and switches to the details page.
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
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Xamarin.Forms;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    /// <summary>
    /// Init must run before Activate, because the updates read StreetParkingData.Start and the
    /// parking id.
    /// </summary>
    public class StreetParkingOngoingParkingViewModel : ViewModelBase, INavigable
    {
        #region Service injections

        private readonly INavigationService _navigationService;
        private readonly IStreetParkingService _streetParkingService;
        private readonly IDialogService _dialogService;
        private readonly IDialer _dialerService;

        #endregion

        #region Commands

        public ICommand HelpCommand { get; private set; }
        public ICommand FinishParkingCommand { get; private set; }
        public ICommand SaveAutomaticRenewalCommand { get; private set; }
        public ICommand DisableOngoingNotificationCommand { get; private set; }

        #endregion

        #region Backing fields

        private bool _isBusy;
        private StreetParkingDetailsModel _streetParkingData;
        private string _parkingTimeLabel;
        private string _parkingTimeElapsedText;
        private string _startDateText;
        /// <summary>
        /// The timer callbacks read this flag and _runEstimatedPriceTimer on each tick, so clearing
        /// one stops its timer at the next tick, not at once.
        /// </summary>
        private bool _runElapsedTimeTimer;
        private float? _estimatedPrice;
        private string _estimatedPriceText;
        private bool _runEstimatedPriceTimer;
        private bool _isAutomaticRenewal;
        private bool _isAutomaticRenewalNextDay;
        private bool _isStoppable;
        private string _zonePricingInfoText;
        private string _maxParkingLengthText;
        private bool _isInitializing;
        private string _ongoingNotificationDateText;
        /// <summary>
        /// Incremented each time a timer starts. A callback compares the value it captured with the
        /// current one, so only the newest timer of each kind keeps running.
        /// </summary>
        private int _elapsedTimeTimerGeneration;
        private int _estimatedPriceTimerGeneration;
        /// <summary>
        /// Set when a renewal save is asked for while IsBusy is true. The IsBusy setter consumes it
        /// on the next change to false, so several requests during one busy period become one save
        /// that sends the latest flags.
        /// </summary>
        private bool _isRenewalSavePending;

        #endregion

        #region Properties

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value changes, so the command refresh and the
                // deferred save run only on a real change; setting false a second time does
                // nothing.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    FinishParkingCommand.RaiseCanExecuteChangedOnCommand();
                    DisableOngoingNotificationCommand.RaiseCanExecuteChangedOnCommand();

                    // A renewal toggled while busy is saved once the flag is released.
                    if (!value && _isRenewalSavePending)
                    {
                        _isRenewalSavePending = false;
                        // SaveAutomaticRenewalAction sets IsBusy back to true before its first
                        // await, so the deferred save runs under the flag like any other
                        // operation.
                        SaveAutomaticRenewalAction();
                    }
                }
            }
        }

        public StreetParkingDetailsModel StreetParkingData
        {
            get => _streetParkingData;
            private set => Set(() => StreetParkingData, ref _streetParkingData, value);
        }

        public string ParkingTimeLabel
        {
            get => _parkingTimeLabel;
            set => Set(() => ParkingTimeLabel, ref _parkingTimeLabel, value);
        }

        public string ParkingTimeElapsedText
        {
            get => _parkingTimeElapsedText;
            set => Set(() => ParkingTimeElapsedText, ref _parkingTimeElapsedText, value);
        }

        public string StartDateText
        {
            get => _startDateText;
            set => Set(() => StartDateText, ref _startDateText, value);
        }

        public float? EstimatedPrice
        {
            get => _estimatedPrice;
            set
            {
                if (Set(() => EstimatedPrice, ref _estimatedPrice, value))
                {
                    // EstimatedPriceText has its own backing field, set by UpdateEstimatedPrice;
                    // this extra notification makes bindings re-read it whenever the numeric price
                    // changes.
                    RaisePropertyChanged(() => EstimatedPriceText);
                }
            }
        }

        public string EstimatedPriceText
        {
            get => _estimatedPriceText;
            set => Set(() => EstimatedPriceText, ref _estimatedPriceText, value);
        }

        /// <summary>
        /// True when the current time is within half an hour either side of the zone's operation
        /// start or end, whichever is given; Duration makes the difference absolute. Example: end
        /// at 18:00 and now 17:40 gives 20 minutes, so true; at 18:45 it is 45 minutes, so false
        /// unless the start is close. The full date counts, and the value is computed on each read
        /// with no change notification.
        /// </summary>
        public bool IsOperationActive
        {
            get
            {
                var result = false;
                if (StreetParkingData != null)
                {
                    if (StreetParkingData.Zone.OperationStart.HasValue)
                    {
                        var diff = DateTime.Now.Subtract(StreetParkingData.Zone.OperationStart.Value).Duration();
                        if (diff.TotalHours <= 0.5)
                        {
                            result = true;
                        }
                    }

                    if (StreetParkingData.Zone.OperationEnd.HasValue)
                    {
                        var diff = DateTime.Now.Subtract(StreetParkingData.Zone.OperationEnd.Value).Duration();
                        if (diff.TotalHours <= 0.5)
                        {
                            result = true;
                        }
                    }
                }

                return result;
            }
        }

        public bool IsAutomaticRenewal
        {
            get => _isAutomaticRenewal;
            set
            {
                if (Set(() => IsAutomaticRenewal, ref _isAutomaticRenewal, value))
                {
                    // Turning renewal off also clears the next-day flag. That inner setter starts
                    // a save first, which sets IsBusy before its first await, so the outer save
                    // waits for it and sends the same values again. Both requests send false for
                    // both flags, because both fields are already updated.
                    if (!value)
                    {
                        IsAutomaticRenewalNextDay = false;
                    }

                    if (!IsInitializing)
                    {
                        SaveAutomaticRenewalAction();
                    }
                }
            }
        }

        public bool IsAutomaticRenewalNextDay
        {
            get => _isAutomaticRenewalNextDay;
            set
            {
                if (Set(() => IsAutomaticRenewalNextDay, ref _isAutomaticRenewalNextDay, value))
                {
                    if (!IsInitializing)
                    {
                        SaveAutomaticRenewalAction();
                    }
                }
            }
        }

        public string ZonePricingInfoText
        {
            get => _zonePricingInfoText;
            set => Set(() => ZonePricingInfoText, ref _zonePricingInfoText, value);
        }

        public string MaxParkingLengthText
        {
            get => _maxParkingLengthText;
            set => Set(() => MaxParkingLengthText, ref _maxParkingLengthText, value);
        }

        public bool IsStoppable
        {
            get => _isStoppable;
            set => Set(() => IsStoppable, ref _isStoppable, value);
        }

        /// <summary>
        /// True only for a zone with a maximum length and a parking without discount. It reads Zone
        /// and Discount directly, so both must be set on StreetParkingData.
        /// </summary>
        public bool HasMaxParkingTime => StreetParkingData.Zone.HasMaxParkingLength && !StreetParkingData.Discount.HasDiscount;

        /// <summary>
        /// While true, the two renewal setters update their fields without saving.
        /// </summary>
        public bool IsInitializing
        {
            get => _isInitializing;
            set => Set(() => IsInitializing, ref _isInitializing, value);
        }

        public string OngoingNotificationDateText
        {
            get => _ongoingNotificationDateText;
            set => Set(() => OngoingNotificationDateText, ref _ongoingNotificationDateText, value);
        }

        #endregion

        public StreetParkingOngoingParkingViewModel(
            INavigationService navigationService,
            IStreetParkingService streetParkingService,
            IDialogService dialogService,
            IDialer dialerService
        )
        {
            _navigationService = navigationService;
            _streetParkingService = streetParkingService;
            _dialogService = dialogService;
            _dialerService = dialerService;

            // Gives bindings a model object before Init replaces it with one built from the DTO.
            StreetParkingData = new StreetParkingDetailsModel();

            // Finishing and saving renewal are disabled while IsBusy. The disable-notification
            // command has no predicate and relies on the IsBusy check inside its action.
            FinishParkingCommand = new RelayCommand(FinishParkingAction, () => !IsBusy);
            SaveAutomaticRenewalCommand = new RelayCommand(SaveAutomaticRenewalAction, () => !IsBusy);
            // Takes the help section as its parameter and is not tied to IsBusy.
            HelpCommand = new RelayCommand<string>(HelpAction);
            DisableOngoingNotificationCommand = new RelayCommand(DisableOngoingNotificationAction);
        }

        /// <summary>
        /// A null DTO throws ArgumentNullException before any state changes. Otherwise it builds
        /// the model, copies the flags, fills the texts and computes the time text once.
        /// </summary>
        public void Init(StreetParkingDetailsDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto), "StreetParkingDetailsDto should not be null!");
            }

            try
            {
                // Keeps the renewal setters below from sending the loaded values back to the
                // server; the finally block resets it even if a step throws.
                IsInitializing = true;

                StreetParkingData = new StreetParkingDetailsModel(dto);
                // Renewal must be assigned before the next-day flag, because setting renewal to
                // false clears next-day. Example: with renewal true in memory, a DTO with renewal
                // false and next-day true ends with next-day true only in this order.
                IsAutomaticRenewal = dto.IsAutomaticRenewal;
                IsAutomaticRenewalNextDay = dto.IsAutomaticRenewalNextDay;
                IsStoppable = dto.IsStoppable;

                //First initialize the texts
                StartDateText = DateToCustomStringConverter.DateTimeToString(StreetParkingData.Start);
                // Placeholder until the first price query in UpdateEstimatedPrice replaces it.
                EstimatedPriceText = TalsaliaResources.PriceQueryInProgressText;

                // Without a notification date, the previous text is left unchanged.
                if (dto.OngoingNotificationDate.HasValue)
                {
                    OngoingNotificationDateText = DateToCustomStringConverter.DateTimeToString(dto.OngoingNotificationDate);
                }

                if (dto.ZoneProfile.IsFixTicketZone)
                {
                    ZonePricingInfoText = TalsaliaResources.StreetParkingFixPriceLabelText;
                }
                else
                {
                    ZonePricingInfoText = TalsaliaResources.StreetParkingHourlyPriceLabelText;
                }

                if (StreetParkingData.Zone.HasMaxParkingLength)
                {
                    MaxParkingLengthText = StreetParkingData.Zone.MaxParkingLengthText;
                }
                else
                {
                    MaxParkingLengthText = TalsaliaResources.StreetParkingMaxParkingLengthUnlimitedText;
                }

                // Fills ParkingTimeLabel and ParkingTimeElapsedText at once; the timers that
                // refresh them start only in Activate.
                UpdateParking();
            }
            finally
            {
                IsInitializing = false;
            }
        }

        #region Action implementations

        /// <summary>
        /// Resets the help view model so the page opens with a fresh instance, sets its address
        /// from the user language and section, then shows the page modally. Failures are only
        /// reported to Crashes, since nothing awaits this async void method.
        /// </summary>
        private async void HelpAction(string helpSection)
        {
            Analytics.TrackEvent("StreetParkingOngoingParking.HelpOptions");

            try
            {
                //Create a new instance
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                var vm = SimpleIoc.Default.GetInstance<HelpViewModel>();
                //Set properties
                var helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, helpSection);
                vm.Url = helpUrl;
                //Navigate to the help page
                await _navigationService.PushModalAndWrapAsync("HelpPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void FinishParkingAction()
        {
            // The event is tracked before the busy check, so it is logged even for a tap that is
            // ignored.
            Analytics.TrackEvent(
                "StreetParkingOngoingParking.StopParking",
                new System.Collections.Generic.Dictionary<string, string>() {{"StreetParkingId", StreetParkingData?.StreetParkingId.ToString()}}
            );

            if (IsBusy)
                return;

            try
            {
                // The flag is raised before the confirmation dialog. While the dialog is open,
                // finish and save are disabled and renewal saves are deferred.
                IsBusy = true;

                // ShowMessage completes with true when the confirm button is chosen; cancelling
                // falls through to finally.
                if (await _dialogService.ShowMessage(
                    TalsaliaResources.StopStreetParkingConfirmationText,
                    TalsaliaResources.ConfirmationText,
                    "OK",
                    TalsaliaResources.CancelButtonText.ToUpperInvariant(),
                    c => { }))
                {
                    await DoFinishParking();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // After a successful finish, NavigateToStreetParkingDetails has already cleared
                // the flag, so this assignment changes nothing.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Handles three outcomes. Success loads the details and switches page; a server error
        /// shows the localized message for its code. A null result shows a generic error offering a
        /// call to customer service. Other exceptions propagate to FinishParkingAction, which
        /// tracks them.
        /// </summary>
        private async System.Threading.Tasks.Task DoFinishParking()
        {
            var endParkingResult = await _streetParkingService.EndParkingAsync(Settings.SessionTicket, StreetParkingData.StreetParkingId);

            if (endParkingResult != null)
            {
                if (endParkingResult.IsSuccessful)
                {
                    await NavigateToStreetParkingDetails();
                }
                else
                {
                    await _dialogService.ShowMessage(
                        ServerErrorMessages.GetLocalizedMessage(endParkingResult.ErrorCode),
                        TalsaliaResources.StreetParkingEndFailedMessageText);
                }
            }
            else
            {
                var confirmed = await _dialogService.ShowMessage(
                    ServerErrorMessages.GetLocalizedMessage("error_unknown"),
                    TalsaliaResources.StreetParkingEndFailedMessageText,
                    TalsaliaResources.HelpOptionCallAsButtonText,
                    TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                    c => { });

                if (confirmed)
                {
                    // A failing dial is tracked here on its own, after the dialog flow has
                    // finished.
                    try
                    {
                        //Call customer service
                        _dialerService.Dial(Settings.CustomerServicePhoneNumber);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Sends both renewal flags as they are when the request runs, so a deferred save carries
        /// the latest toggles. Success changes nothing locally; a failure shows an error for the
        /// server code.
        /// </summary>
        private async void SaveAutomaticRenewalAction()
        {
            Analytics.TrackEvent(
                "StreetParkingOngoingParking.SaveAutomaticRenewal"
            );

            // While another operation holds IsBusy, the save waits until the flag is released.
            if (IsBusy)
            {
                _isRenewalSavePending = true;
                return;
            }

            try
            {
                IsBusy = true;

                var result = await _streetParkingService.SaveRenewalAsync(Settings.SessionTicket, StreetParkingData.StreetParkingId, IsAutomaticRenewal, IsAutomaticRenewalNextDay);
                if (result.IsSuccessful)
                {
                    //Nothing to do here
                }
                else
                {
                    await _dialogService.ShowError(
                        ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                        TalsaliaResources.FailedToSaveStreetParkingAutomaticRenewal,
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
        /// Asks for confirmation, then disables the reminder on the server. Success clears
        /// OngoingNotificationDateText; failure shows the error for the server code. Unlike the
        /// renewal save, a call made while busy is dropped, not deferred.
        /// </summary>
        private async void DisableOngoingNotificationAction()
        {
            Analytics.TrackEvent(
                "StreetParkingOngoingParking.DisableOngoingNotificaiton"
            );

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                if (await _dialogService.ShowMessage(
                    TalsaliaResources.DeleteStreetParkingReminderConfirmationText,
                    TalsaliaResources.ConfirmationText,
                    "OK",
                    TalsaliaResources.CancelButtonText.ToUpperInvariant(),
                    c => { }))
                {
                    var result = await _streetParkingService.DisableNotificationAsync(Settings.SessionTicket, StreetParkingData.StreetParkingId);
                    if (result.IsSuccessful)
                    {
                        OngoingNotificationDateText = null;
                    }
                    else
                    {
                        await _dialogService.ShowError(
                            ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                            TalsaliaResources.FailedToDisableOngoingNotification,
                            "OK",
                            () => { });
                    }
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

        #region Update logic

        /// <summary>
        /// Before the start time the text counts down from now to the start; afterwards it counts
        /// up from the start. Start is read with .Value, so it must be set. Example: start 10:00
        /// and now 9:50 gives the until-start label with a 10-minute difference; at 10:20, the
        /// elapsed label with 20 minutes.
        /// </summary>
        private void UpdateParking()
        {
            var now = DateTime.Now;

            if (StreetParkingData.Start.Value > now)
            {
                //Not started yet
                ParkingTimeLabel = TalsaliaResources.TimeUntilTheStartOfParking.ToUpperInvariant();
                ParkingTimeElapsedText = DateDiffFormatter.FormatDateDiff(now, StreetParkingData.Start.Value);
            }
            else
            {
                ParkingTimeLabel = TalsaliaResources.ElapsedTime.ToUpperInvariant();
                ParkingTimeElapsedText = DateDiffFormatter.FormatDateDiff(StreetParkingData.Start.Value, now);
            }
        }

        /// <summary>
        /// A null or unsuccessful response leaves every value as it was. Because it is async void,
        /// it returns at its first await, so timer ticks do not wait for it, and exceptions are
        /// only tracked.
        /// </summary>
        private async void UpdateEstimatedPrice()
        {
            try
            {
                var priceInfo = await _streetParkingService.GetCurrentPriceAsync(Settings.SessionTicket, StreetParkingData.StreetParkingId);
                if (priceInfo != null)
                {
                    if (priceInfo.IsSuccessful)
                    {
                        EstimatedPrice = priceInfo.CurrentPrice;

                        if (EstimatedPrice.HasValue && EstimatedPrice.Value > 0.0f)
                        {
                            // N0 rounds to a whole number with the culture's group separators; for
                            // example, 1234.6 becomes 1,235 Ft under an English culture. Zero or
                            // no price shows the still-free text instead.
                            EstimatedPriceText = $"{EstimatedPrice:N0} Ft";
                        }
                        else
                        {
                            EstimatedPriceText = TalsaliaResources.IsStillFree;
                        }

                        //Update stoppable flag
                        IsStoppable = priceInfo.IsStoppable;

                        // A parking that no longer runs is handled through IsStoppable. If it is
                        // stoppable, the page moves to the details view; otherwise only the price
                        // timer stops while the elapsed timer keeps going.
                        if (!priceInfo.IsRunning)
                        {
                            if (IsStoppable)
                            {
                                //The parking has been finished elsewhere, probably
                                await NavigateToStreetParkingDetails();
                            }
                            else
                            {
                                //Stop the estimation
                                _runEstimatedPriceTimer = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Prepares a fresh details view model before any page change, so the new page binds to
        /// initialized data. It then clears IsBusy and shows the details page modally over the
        /// root.
        /// </summary>
        private async System.Threading.Tasks.Task NavigateToStreetParkingDetails()
        {
            //Read the parking details after the stop
            var streetParkingDetails = await _streetParkingService.GetStreetParkingDetailsAsync(Settings.SessionTicket, StreetParkingData.StreetParkingId);

            //Create a new instance
            ViewModelLocator.ResetViewModel<StreetParkingDetailsViewModel>();
            var vm = SimpleIoc.Default.GetInstance<StreetParkingDetailsViewModel>();
            vm.Init(streetParkingDetails);

            // Cleared before the page switch; if a renewal save was deferred, it starts now.
            IsBusy = false;

            //Switch the page - Ugly workaround for iOS
            if (Device.RuntimePlatform == Device.iOS)
            {
                await System.Threading.Tasks.Task.Delay(100);
            }

            await _navigationService.PopToRootAsync();
            await _navigationService.PushModalAndWrapAsync("StreetParkingDetailsPage");
        }

        /// <summary>
        /// Device.StartTimer repeats the callback until it returns false. Example: Activate,
        /// Deactivate and Activate again within ten seconds leaves the first timer pending with the
        /// run flag true again. Its captured generation 1 no longer matches 2, so it stops and only
        /// the new timer continues.
        /// </summary>
        private void InitElapsedTimeTimer()
        {
            _runElapsedTimeTimer = true;
            var generation = ++_elapsedTimeTimerGeneration;

            Device.StartTimer(TimeSpan.FromSeconds(10.0), () =>
            {
                var keepRunning = _runElapsedTimeTimer && generation == _elapsedTimeTimerGeneration;
                if (keepRunning)
                {
                    UpdateParking();
                }

                return keepRunning;
            });
        }

        private void InitEstimatedPriceTimer()
        {
            _runEstimatedPriceTimer = true;
            var generation = ++_estimatedPriceTimerGeneration;

            //Run the timer with 1 minute delay
            Device.StartTimer(TimeSpan.FromMinutes(1.0), () =>
            {
                var keepRunning = _runEstimatedPriceTimer && generation == _estimatedPriceTimerGeneration;
                if (keepRunning)
                {
                    UpdateEstimatedPrice();
                }

                return keepRunning;
            });
        }

        #endregion

        #region INavigable implementation

        /// <summary>
        /// Each call restarts both timers with a new generation, so repeated activation does not
        /// stack timers.
        /// </summary>
        public void Activate()
        {
            //Force parking update
            UpdateParking();
            //Force estimated price update
            UpdateEstimatedPrice();

            //Start timers
            InitElapsedTimeTimer();
            InitEstimatedPriceTimer();
        }

        /// <summary>
        /// Only clears the run flags. Timer callbacks stop at their next tick, and a price query
        /// already in flight still completes.
        /// </summary>
        public void Deactivate()
        {
            //Stop timers
            _runElapsedTimeTimer = false;
            _runEstimatedPriceTimer = false;
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // Stops the timers too, so a released view model stops refreshing at the next tick.
            Deactivate();
        }

        #endregion
    }
}
