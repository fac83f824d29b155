/*
 * Polls a charging service every 2 seconds until a charging process is reported complete, then
 * closes this modal page and opens the charging details page. Activate runs one check right away,
 * then starts the timer. The _isBusy flag makes overlapping checks return at once. An unsuccessful
 * status shows a localized error, and the next successful status clears it. Deactivate and Cleanup
 * clear _runTimer, and _timerGeneration stops older timers when a new one starts.
 */
namespace Talsalia.ViewModel
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Ioc;
    using GalaSoft.MvvmLight.Views;
    using Microsoft.AppCenter.Crashes;
    using Talsalia.Helpers;
    using Talsalia.Service.Dto;
    using Talsalia.Service.Interface;
    using INavigationService = Talsalia.Service.Interface.INavigationService;
    using Xamarin.Forms;

    public class WaitingToFinishChargingViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;
        private readonly IChargerService _chargerService;
        private readonly IDialogService _dialogService;
        private bool _isBusy;
        private long _chargingProcessId;
        private bool _runTimer;
        /// <summary>
        /// Bumped per InitTimer. An older timer sees a different number on its next tick and
        /// returns false.
        /// </summary>
        private int _timerGeneration;
        private string _errorMessage;

        public ICommand SkipCommand { get; private set; }

        public WaitingToFinishChargingViewModel(INavigationService navigationService, IChargerService chargerService, IDialogService dialogService)
        {
            _navigationService = navigationService;
            _chargerService = chargerService;
            _dialogService = dialogService;

            // Skip is disabled while a check is running; the IsBusy setter tells the command when
            // this changes.
            SkipCommand = new RelayCommand(SkipAction, () => !IsBusy);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    SkipCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public long ChargingProcessId
        {
            get => _chargingProcessId;
            set => Set(() => ChargingProcessId, ref _chargingProcessId, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => Set(() => ErrorMessage, ref _errorMessage, value);
        }

        /// <summary>
        /// Closes the modal page without awaiting the returned task.
        /// </summary>
        private void SkipAction()
        {
            _navigationService.PopModalAsync();
        }

        private void InitTimer()
        {
            _runTimer = true;
            var generation = ++_timerGeneration;
            // Each tick schedules a check on the UI thread. Returning false after _runTimer is
            // cleared ends the timer.
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                // A newer timer replaced this one, so it stops.
                if (generation != _timerGeneration)
                    return false;
                if (_runTimer)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await UpdateChargingProcess();
                    });
                }

                return _runTimer;
            });
        }

        /// <summary>
        /// Only a successful, completed status, followed by a successful status fetch, ends polling
        /// and navigates. A null or unsuccessful result lets the next tick ask again. Exceptions
        /// are reported to App Center.
        /// </summary>
        private async Task UpdateChargingProcess()
        {
            // Returns at once if a check from an earlier tick or from Activate is still running.
            if (_isBusy) return;
            try
            {
                IsBusy = true;

                var status = await _chargerService.GetChargingProcessComplitionInfo(Settings.SessionTicket, ChargingProcessId);

                if (status != null)
                {
                    if (status.IsSuccessful)
                    {
                        // A successful response clears any error left by an earlier failed check.
                        ErrorMessage = null;

                        if (status.IsCompleted)
                        {
                            // The pop is posted before the status fetch. If that fetch returns
                            // null or fails, _runTimer stays true and the next tick repeats the
                            // check.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await _navigationService.PopModalAsync();
                            });


                            var result = await _chargerService.GetChargingProcessStatus(Settings.SessionTicket, ChargingProcessId);
                            if (result != null && result.IsSuccessful)
                            {
                                // A fresh ChargingDetailsViewModel is created and given the status
                                // before its page is pushed.
                                ViewModelLocator.ResetViewModel<ChargingDetailsViewModel>();
                                var vm = SimpleIoc.Default.GetInstance<ChargingDetailsViewModel>();
                                vm.Init(result);

                                IsBusy = false;
                                // Clearing this makes the timer return false at its next tick.
                                _runTimer = false;

                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await _navigationService.PushModalAndWrapAsync("ChargingDetailsPage");
                                });
                            }
                        }
                    }
                    else
                    {
                        // The server error code is shown as a localized message; polling
                        // continues.
                        ErrorMessage = ServerErrorMessages.GetLocalizedMessage(status.ErrorCode);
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

        /// <summary>
        /// Runs one check right away, then starts the 2-second timer.
        /// </summary>
        public async void Activate()
        {
            await UpdateChargingProcess();
            InitTimer();
        }

        /// <summary>
        /// Ends the timer at its next tick; a check already in progress still finishes.
        /// </summary>
        public void Deactivate()
        {
            _runTimer = false;
        }

        /// <summary>
        /// Stops polling, then runs the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            _runTimer = false;
            base.Cleanup();
        }
    }
}
