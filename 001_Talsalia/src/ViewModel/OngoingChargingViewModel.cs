/*
 * Drives the page that shows a charging session while it runs. It polls the charger service for
 * the session's status and copies the result into bindable properties. It also refreshes the
 * elapsed-time text on its own schedule and lets the user stop the session. When the session ends
 * or is stopped, it closes itself and opens either the charging details page or the page that
 * waits for the cable to be unplugged. Activate and Deactivate start and stop the polling timers;
 * a generation counter keeps timers from an earlier activation from running on.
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
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Xamarin.Forms;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    public class OngoingChargingViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;
        private readonly IChargerService _chargerService;
        private readonly IDialogService _dialogService;

        public ICommand FinishChargingCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }

        private bool _isBusy;
        private bool _runUpdateDataTimer;
        private bool _runUpdateChargingTimeTimer;
        /// <summary>
        /// Bumped by Deactivate; each timer callback keeps the value from when it was started and
        /// returns false once they differ. If the page is deactivated and then activated again, the
        /// old timers die on their next tick and only the new pair keeps running.
        /// </summary>
        private int _timerGeneration;

        private long _chargerId;
        private long _chargingProcessId;

        private string _chargerIdentification;
        private string _positionIdentification;
        private int _chargerPower;
        private string _chargerPlugType;

        private float _throughputPower;
        private float _totalPower;
        private float _actualCurrent;
        private float _currentPrice;
        private float _serviceFee;
        private DateTime _chargeStart;

        private bool _isCableAttached;
        private bool _hasServiceFee;

        private string _chargingTime;

        private string _midMeasurerIdentification;
        private DateTime? _midMeasurerCertifiedUntil;

        private bool _isCostBearedByCompany;
        private string _companyName;

        public OngoingChargingViewModel(INavigationService navigationService, IChargerService chargerService, IDialogService dialogService)
        {
            _navigationService = navigationService;
            _chargerService = chargerService;
            _dialogService = dialogService;

            // All three commands are disabled while a status poll or stop request is in flight.
            CloseCommand = new RelayCommand(CloseAction, () => !IsBusy);
            FinishChargingCommand = new RelayCommand(FinishChargingAction, () => !IsBusy);
            RefreshCommand = new RelayCommand(RefreshAction, () => !IsBusy);
        }

        public bool IsBusy
        {
            get => _isBusy;
            // Only FinishChargingCommand and RefreshCommand are told to re-query CanExecute when
            // the value actually changes; Set returns false for a repeated value, so no
            // notification is sent then.
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    FinishChargingCommand.RaiseCanExecuteChangedOnCommand();
                    RefreshCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public long ChargerId { get => _chargerId; set => Set(() => ChargerId, ref _chargerId, value); }
        public long ChargingProcessId { get => _chargingProcessId; set => Set(() => ChargingProcessId, ref _chargingProcessId, value); }

        public string ChargerIdentification { get => _chargerIdentification; set => Set(() => ChargerIdentification, ref _chargerIdentification, value); }
        public string PositionIdentification { get => _positionIdentification; set => Set(() => PositionIdentification, ref _positionIdentification, value); }
        public int ChargerPower
        {
            get => _chargerPower;
            set
            {
                Set(() => ChargerPower, ref _chargerPower, value);
            }
        }
        public string ChargerPlugType
        {
            get => _chargerPlugType;
            set
            {
                Set(() => ChargerPlugType, ref _chargerPlugType, value);
            }
        }

        public float ThroughputPower { get => _throughputPower; set => Set(() => ThroughputPower, ref _throughputPower, value); }
        public float TotalPower { get => _totalPower; set => Set(() => TotalPower, ref _totalPower, value); }
        public float ActualCurrent { get => _actualCurrent; set => Set(() => ActualCurrent, ref _actualCurrent, value); }
        public float CurrentPrice { get => _currentPrice; set => Set(() => CurrentPrice, ref _currentPrice, value); }
        public float ServiceFee { get => _serviceFee; set => Set(() => ServiceFee, ref _serviceFee, value); }
        public DateTime ChargeStart { get => _chargeStart; set => Set(() => ChargeStart, ref _chargeStart, value); }

        public bool IsCableAttached { get => _isCableAttached; set => Set(() => IsCableAttached, ref _isCableAttached, value); }
        public bool HasServiceFee { get => _hasServiceFee; set => Set(() => HasServiceFee, ref _hasServiceFee, value); }

        public string ChargingTime { get => _chargingTime; set => Set(() => ChargingTime, ref _chargingTime, value); }

        public string MidMeasurerIdentification { get => _midMeasurerIdentification; set => Set(() => MidMeasurerIdentification, ref _midMeasurerIdentification, value); }
        public DateTime? MidMeasurerCertifiedUntil { get => _midMeasurerCertifiedUntil; set => Set(() => MidMeasurerCertifiedUntil, ref _midMeasurerCertifiedUntil, value); }

        /// <summary>
        /// Computed on every read rather than stored, which is why Activate raises its change
        /// notification by hand. If the navigation service throws, the error is reported and the
        /// page is treated as non-modal, so closing falls back to PopAsync.
        /// </summary>
        public bool IsModal
        {
            get
            {
                bool isModal = false;
                try
                {
                    isModal = _navigationService.IsModal("OngoingChargingPage");
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
                return isModal;
            }
        }

        public bool IsCostBearedByCompany { get => _isCostBearedByCompany; set => Set(() => IsCostBearedByCompany, ref _isCostBearedByCompany, value); }
        public string CompanyName { get => _companyName; set => Set(() => CompanyName, ref _companyName, value); }

        /// <summary>
        /// Device.StartTimer repeats the callback for as long as it returns true. The return value
        /// is therefore _runUpdateDataTimer, which ClosePage and Deactivate clear to end the loop
        /// after the next tick.
        /// </summary>
        private void InitUpdateDataTimer()
        {
            _runUpdateDataTimer = true;
            int generation = _timerGeneration;
            Device.StartTimer(TimeSpan.FromSeconds(60), () =>
            {
                if (generation != _timerGeneration)
                    return false;
                // The poll is gated on the charging-time flag; the data flag only decides whether
                // the timer reschedules.
                if (_runUpdateChargingTimeTimer)
                    UpdateCharging();
                return _runUpdateDataTimer;
            });
        }

        /// <summary>
        /// Ticks every 30 seconds, twice as often as the data poll, so the elapsed time moves
        /// between server updates without a network call.
        /// </summary>
        private void InitUpdateChargingTimeTimer()
        {
            _runUpdateChargingTimeTimer = true;
            int generation = _timerGeneration;
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                if (generation != _timerGeneration)
                    return false;
                if (_runUpdateChargingTimeTimer)
                    UpdateChargingTime();
                return _runUpdateChargingTimeTimer;
            });
        }

        /// <summary>
        /// Runs as async void from timers, Activate and the refresh command, so nobody awaits it.
        /// The IsBusy guard drops any call that arrives while another poll or a stop request is
        /// running, instead of queuing it. A null result or one that is not successful leaves the
        /// displayed values unchanged.
        /// </summary>
        private async void UpdateCharging()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                ChargingProcessStatusResultDto chargingInfo = await _chargerService.GetChargingProcessStatus(Settings.SessionTicket, ChargingProcessId);
                if (chargingInfo != null)
                {
                    if (chargingInfo.IsSuccessful)
                    {
                        if (chargingInfo.Status.IsChargingInProgress)
                        {
                            ChargerId = chargingInfo.Charger.ChargerId;
                            ChargerIdentification = chargingInfo.Charger.Identification;
                            PositionIdentification = chargingInfo.Charger.PositionIdentification;
                            ChargerPlugType = chargingInfo.Charger.PlugType.ToDisplayName();
                            ChargerPower = chargingInfo.Charger.Power;

                            IsCableAttached = chargingInfo.Charger.IsCableAttached;
                            MidMeasurerIdentification = chargingInfo.Charger.MidMeasurerIdentification;
                            MidMeasurerCertifiedUntil = chargingInfo.Charger.MidMeasurerCertifiedUntil;

                            ThroughputPower = chargingInfo.Status.ThroughputPower;
                            TotalPower = chargingInfo.Status.TotalPower;
                            ActualCurrent = chargingInfo.Status.ActualCurrent;
                            CurrentPrice = chargingInfo.Status.CurrentPrice;
                            ServiceFee = chargingInfo.ServiceFee;
                            // Derived from the per-unit price, not from ServiceFee: a CurrentPrice
                            // of 0.35 gives true, a price of 0 gives false, whatever ServiceFee
                            // holds.
                            HasServiceFee = CurrentPrice > 0;

                            ChargeStart = chargingInfo.Status.ChargeStart;

                            IsCostBearedByCompany = chargingInfo.PaymentMode == PaymentMode.COMPANY;
                            CompanyName = chargingInfo.Company?.Name;

                            // On the first successful poll ChargingTime is still empty. Filling it
                            // here shows a value right away instead of waiting up to 30 seconds
                            // for the first charging-time tick.
                            if (string.IsNullOrWhiteSpace(ChargingTime))
                            {
                                UpdateChargingTime();
                            }
                        }
                        else
                        {
                            // Stop refreshing data, go to charging detail page
                            await CloseAndGoToChargingDetailsPage();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported to App Center and swallowed; the finally block still
                // clears IsBusy so later polls and commands can run.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void UpdateChargingTime()
        {
            // Uses local time, so ChargeStart is compared against local time as returned by the
            // service.
            DateTime endDate = DateTime.Now;
            ChargingTime = DateDiffFormatter.FormatDateDiff(ChargeStart, endDate);
        }

        /// <summary>
        /// Unlike ClosePage, this leaves the timer flags set; the timers stop only when Deactivate
        /// advances the generation.
        /// </summary>
        private async void CloseAction()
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

        private void RefreshAction()
        {
            Analytics.TrackEvent("OngoingCharging.Refresh", new Dictionary<string, string>
            {
                { "ChargingProcessId", ChargingProcessId.ToString() }
            });
            // Does nothing if a poll is already running, because of the IsBusy guard in
            // UpdateCharging.
            UpdateCharging();
        }

        private async void FinishChargingAction()
        {
            Analytics.TrackEvent("OngoingCharging.StopCharging", new Dictionary<string, string>
            {
                { "ChargingProcessId", ChargingProcessId.ToString() }
            });

            // The analytics event above is sent even when this guard then ignores the tap.
            if (IsBusy) return;

            try
            {
                bool confirmed = await _dialogService.ShowMessage(TalsaliaResources.StopChargingConfirmationText, TalsaliaResources.ConfirmationText, TalsaliaResources.StopButtonText.ToUpperInvariant(), TalsaliaResources.CancelButtonText.ToUpperInvariant(), null);
                if (confirmed)
                {
                    // Set only after the user confirms, so the confirmation dialog itself does not
                    // disable the commands.
                    IsBusy = true;

                    EndChargingResultDto endChargingInfo = await _chargerService.EndCharging(Settings.SessionTicket, ChargingProcessId);
                    if (endChargingInfo != null)
                    {
                        if (endChargingInfo.IsSuccessful)
                        {
                            // The server may answer that charging ends only once the cable is
                            // pulled out. In that case the user is sent to the waiting page rather
                            // than the details page.
                            if (endChargingInfo.StopOnlyWhenCableRemoved)
                            {
                                await CloseAndWaitToDisconnectChargerPage();
                            }
                            else
                            {
                                // Stop refreshing data, go to charging detail page
                                await CloseAndGoToChargingDetailsPage();
                            }
                        }
                        else
                        {
                            // An already-stopped session is handled like a successful stop, so a
                            // second tap or a stop from elsewhere still leads to the right
                            // follow-up page instead of an error.
                            if (endChargingInfo.ErrorCode == "error_charging_already_stopped")
                            {
                                if (endChargingInfo.StopOnlyWhenCableRemoved)
                                {
                                    await CloseAndWaitToDisconnectChargerPage();
                                }
                                else
                                {
                                    await CloseAndGoToChargingDetailsPage();
                                }
                            }
                            else
                            {
                                // Any other error code is shown as a localized server message; the
                                // page stays open and IsBusy is cleared in finally.
                                await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage(endChargingInfo.ErrorCode), TalsaliaResources.FinishChargingFailedMessageText);
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Also runs after navigating away. Both close helpers have already cleared IsBusy
                // before pushing the next page.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clearing both flags makes each timer return false on its next tick, so no further polls
        /// run once the page is gone.
        /// </summary>
        private async Task ClosePage()
        {
            _runUpdateDataTimer = false;
            _runUpdateChargingTimeTimer = false;
            // Close current page
            if (IsModal)
            {
                await _navigationService.PopModalAsync();
            }
            else
            {
                await _navigationService.PopAsync();
            }
        }

        private async Task CloseAndGoToChargingDetailsPage()
        {
            // The page is closed before the final status is fetched. If that fetch returns null or
            // is unsuccessful, the user ends up on the previous page with no details page pushed.
            await ClosePage();

            ChargingProcessStatusResultDto result = await _chargerService.GetChargingProcessStatus(Settings.SessionTicket, ChargingProcessId);
            if (result != null && result.IsSuccessful)
            {
                // The details view model is reset in the locator, then fetched from SimpleIoc and
                // given the fetched status before its page is pushed as a wrapped modal.
                ViewModelLocator.ResetViewModel<ChargingDetailsViewModel>();
                ChargingDetailsViewModel vm = SimpleIoc.Default.GetInstance<ChargingDetailsViewModel>();
                vm.Init(result);
                // Cleared before the push so the commands are enabled again; the caller's finally
                // block would only do this after the push completes.
                IsBusy = false;
                await _navigationService.PushModalAndWrapAsync("ChargingDetailsPage");
            }
        }

        private async Task CloseAndWaitToDisconnectChargerPage()
        {
            await ClosePage();
            IsBusy = false;

            ViewModelLocator.ResetViewModel<WaitingToFinishChargingViewModel>();
            WaitingToFinishChargingViewModel vm = SimpleIoc.Default.GetInstance<WaitingToFinishChargingViewModel>();
            // The waiting page's view model is given the process id here; it needs no status fetch
            // first, so this path always navigates.
            vm.ChargingProcessId = ChargingProcessId;
            await _navigationService.PushModalAndWrapAsync("WaitingToFinishChargingPage");
        }

        /// <summary>
        /// Called when the page becomes visible. It polls once immediately, because the first data
        /// tick would otherwise take 60 seconds, then starts both timers under the current
        /// generation.
        /// </summary>
        public void Activate()
        {
            UpdateCharging();
            InitUpdateDataTimer();
            InitUpdateChargingTimeTimer();

            RaisePropertyChanged(() => IsModal);
        }

        /// <summary>
        /// Advancing the generation stops both timers on their next tick, even if a later Activate
        /// sets the run flags back to true before that tick fires.
        /// </summary>
        public void Deactivate()
        {
            _timerGeneration++;
            _runUpdateDataTimer = false;
            _runUpdateChargingTimeTimer = false;
        }
    }
}
