/*
 * Waits for a parking session to start or end at a gate by polling a backend service, then
 * navigates to a details page. Activate runs one check right away and starts a 3-second polling
 * timer only if that check did not end polling. IsStartParking and IsPassParking pick one of four
 * checks, which all share the _isBusy guard. When a check sees the state it waits for, it clears
 * _runPollingTimer, pops to root, gives a freshly reset view model its data and pushes that view
 * model's page modally. Callers set the flags and IDs before Activate; Cancel, Deactivate and
 * Cleanup stop polling.
 */
namespace Talsalia.ViewModel
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Microsoft.AppCenter.Crashes;
    using Talsalia.Helpers;
    using Talsalia.Model;
    using Talsalia.Service.Dto;
    using Talsalia.Service.Interface;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Ioc;
    using Talsalia.Resource;
    using Xamarin.Forms;

    public class WaitingToDriveThroughGateViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Backs the open-ended checks, which ask about a start by PositionId and about an end by
        /// ReservationId.
        /// </summary>
        private readonly IOpenEndedParkingService _openEndedParkingService;
        /// <summary>
        /// Backs the pass checks, which ask about a start by PassId and about an end by
        /// ReservationId.
        /// </summary>
        private readonly IPassService _passService;
        /// <summary>
        /// Re-entrancy guard shared by all four checks; it is read directly and written through
        /// IsBusy so bindings and the cancel command are notified.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Keeps polling alive. The timer callback returns this value, so clearing it anywhere ends
        /// the timer at its next tick.
        /// </summary>
        private bool _runPollingTimer;
        /// <summary>
        /// Bumped each time a timer starts. A tick whose captured number is out of date returns
        /// false, so only the newest timer polls. Example: two Activate calls create timers 1 and
        /// 2, and timer 1 stops at its next tick because the field is now 2.
        /// </summary>
        private int _pollingTimerGeneration;
        /// <summary>
        /// True selects the start checks, which wait for the session to begin. False selects the
        /// end checks, which wait for it to finish.
        /// </summary>
        private bool _isStartParking;
        private bool _isPassParking;
        private string _driveInOrOutText;

        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// The IDs start at -1 until a caller sets the one the chosen check uses.
        /// </summary>
        private long _reservationId = -1;
        private long _positionId = -1;
        private long _passId = -1;

        public WaitingToDriveThroughGateViewModel(INavigationService navigationService, IOpenEndedParkingService openEndedParkingService, IPassService passService)
        {
            _navigationService = navigationService;
            _openEndedParkingService = openEndedParkingService;
            _passService = passService;

            CancelCommand = new RelayCommand(CancelAction);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value actually changes, so the command is
                // notified once per transition.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    CancelCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public long ReservationId
        {
            get => _reservationId;
            set => Set(() => ReservationId, ref _reservationId, value);
        }

        public long PositionId
        {
            get => _positionId;
            set => Set(() => PositionId, ref _positionId, value);
        }

        public long PassId
        {
            get => _passId;
            set => Set(() => PassId, ref _passId, value);
        }

        /// <summary>
        /// Asks the navigation service whether this page was shown modally. Any exception is
        /// reported to App Center and the answer falls back to false.
        /// </summary>
        public bool IsModal
        {
            get
            {
                bool isModal = false;
                try
                {
                    isModal = _navigationService.IsModal("WaitingToDriveThroughGatePage");
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
                return isModal;
            }
        }

        public bool IsStartParking
        {
            get => _isStartParking;
            set => Set(() => IsStartParking, ref _isStartParking, value);
        }

        public bool IsPassParking
        {
            get => _isPassParking;
            set => Set(() => IsPassParking, ref _isPassParking, value);
        }

        public string DriveInOrOutText
        {
            get => _driveInOrOutText;
            set => Set(() => DriveInOrOutText, ref _driveInOrOutText, value);
        }

        /// <summary>
        /// Stops polling before leaving, so the next timer tick returns false. It then pops the
        /// page the same way it was shown, modally or on the normal stack.
        /// </summary>
        private async void CancelAction()
        {
            _runPollingTimer = false;
            if (IsModal)
            {
                await _navigationService.PopModalAsync();
            }
            else
            {
                await _navigationService.PopAsync();
            }
        }

        /// <summary>
        /// Only a non-null, successful status with IsStarted ends polling and navigates. Any other
        /// outcome just releases the busy flag, and the next tick asks again.
        /// </summary>
        private async Task IsOpenEndedParkingStarted()
        {
            // A check still running from an earlier tick or from Activate makes this call return
            // at once. Overlapping checks are skipped, not queued.
            if (_isBusy) return;
            try
            {
                IsBusy = true;

                ParkingStartResultDto status = await _openEndedParkingService.GetOpenEndedParkingStartInfo(Settings.SessionTicket, PositionId);

                if (status != null)
                {
                    if (status.IsSuccessful)
                    {
                        if (status.IsStarted)
                        {
                            // Polling is cleared before navigating, so a tick already scheduled
                            // ends the timer and does not start another check.
                            _runPollingTimer = false;
                            // Navigation is posted to the main thread, after this check's own work.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await _navigationService.PopToRootAsync();
                            });

                            // Resetting and then resolving yields a fresh PositionInfoViewModel.
                            // It is initialised with the status before its page is pushed.
                            ViewModelLocator.ResetViewModel<PositionInfoViewModel>();
                            var vm = SimpleIoc.Default.GetInstance<PositionInfoViewModel>();
                            vm.Init(status);

                            // Busy is released before the delay and the push; the finally block
                            // sets it false again, which changes nothing.
                            IsBusy = false;

                            // On iOS only, waits 100 ms after posting the pop-to-root before
                            // posting the modal push.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                await Task.Delay(100);
                            }

                            // The push is posted after the pop-to-root, so both go onto the main
                            // thread queue in that order.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await _navigationService.PushModalAndWrapAsync("PositionInfoPage");
                            });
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
                IsBusy = false;
            }
        }

        /// <summary>
        /// Waits for the open-ended reservation to finish, then fetches its details for the booking
        /// details page. If the details come back null, polling has already stopped and only the
        /// pop-to-root happens.
        /// </summary>
        private async Task IsOpenEndedParkingEnded()
        {
            if (_isBusy) return;
            try
            {
                IsBusy = true;

                ParkingCompleteResultDto status = await _openEndedParkingService.GetOpenEndedParkingComplitionInfo(Settings.SessionTicket, ReservationId);

                if (status != null)
                {
                    if (status.IsSuccessful)
                    {
                        if (status.IsFinished)
                        {
                            // Cleared before the details call, so if that call throws, the catch
                            // only logs it and polling stays stopped.
                            _runPollingTimer = false;

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await _navigationService.PopToRootAsync();
                            });

                            OpenEndedReservationDetailsDto parkingDetails = await _openEndedParkingService.GetReservationDetailsAsync(Settings.SessionTicket, ReservationId);

                            if (parkingDetails != null)
                            {
                                var model = new OpenEndedReservationDetailsModel(parkingDetails);

                                ViewModelLocator.ResetViewModel<OpenEndedBookingDetailsViewModel>();
                                var vm = SimpleIoc.Default.GetInstance<OpenEndedBookingDetailsViewModel>();
                                vm.Init(model);

                                IsBusy = false;

                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    await Task.Delay(100);
                                }

                                // This lambda awaits a second pop-to-root before pushing, so the
                                // push starts only after that pop completes.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await _navigationService.PopToRootAsync();
                                    await _navigationService.PushModalAndWrapAsync("OpenEndedBookingDetailsPage");
                                });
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
                IsBusy = false;
            }
        }


        /// <summary>
        /// Same flow as the open-ended start check, but it polls the pass service by PassId. Its
        /// PassOpenGateResultDto is handed to PositionInfoViewModel.Init.
        /// </summary>
        private async Task IsPassParkingStarted()
        {
            if (_isBusy) return;
            try
            {
                IsBusy = true;

                PassOpenGateResultDto status = await _passService.GetPassParkingStartInfo(Settings.SessionTicket, PassId);

                if (status != null)
                {
                    if (status.IsSuccessful)
                    {
                        if (status.IsStarted)
                        {
                            _runPollingTimer = false;
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await _navigationService.PopToRootAsync();
                            });

                            ViewModelLocator.ResetViewModel<PositionInfoViewModel>();
                            var vm = SimpleIoc.Default.GetInstance<PositionInfoViewModel>();
                            vm.Init(status);

                            IsBusy = false;

                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                await Task.Delay(100);
                            }

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await _navigationService.PushModalAndWrapAsync("PositionInfoPage");
                            });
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
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same flow as the open-ended end check, but through the pass service; both the completion
        /// call and the details call use ReservationId.
        /// </summary>
        private async Task IsPassParkingEnded()
        {
            if (_isBusy) return;
            try
            {
                IsBusy = true;

                ParkingCompleteResultDto status = await _passService.GetPassParkingComplitionInfo(Settings.SessionTicket, ReservationId);

                if (status != null)
                {
                    if (status.IsSuccessful)
                    {
                        if (status.IsFinished)
                        {
                            _runPollingTimer = false;

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await _navigationService.PopToRootAsync();
                            });

                            PassReservationDetailsDto passReservationDetails = await _passService.GetReservationDetails(Settings.SessionTicket, ReservationId);

                            if (passReservationDetails != null)
                            {
                                var model = new PassReservationDetailsModel(passReservationDetails);

                                ViewModelLocator.ResetViewModel<PassBookingDetailsViewModel>();
                                var vm = SimpleIoc.Default.GetInstance<PassBookingDetailsViewModel>();
                                vm.Init(model);

                                IsBusy = false;

                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    await Task.Delay(100);
                                }

                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await _navigationService.PopToRootAsync();
                                    await _navigationService.PushModalAndWrapAsync("PassBookingDetailsPage");
                                });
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
                IsBusy = false;
            }
        }

        /// <summary>
        /// Starts a repeating 3-second timer tied to a new generation number. Each tick either
        /// stops the timer or posts one check to the main thread.
        /// </summary>
        private void InitPollingTimer()
        {
            _runPollingTimer = true;
            var generation = ++_pollingTimerGeneration;
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                // A newer timer has started since this one, so this one ends here.
                if (generation != _pollingTimerGeneration)
                    return false;
                if (_runPollingTimer)
                {
                    // The check is posted to the UI thread and not awaited, and each check catches
                    // its own exceptions.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The same four-way choice as in Activate: IsStartParking picks start or
                        // end, and IsPassParking picks pass or open-ended.
                        if (IsStartParking)
                        {
                            if (IsPassParking)
                            {
                                await IsPassParkingStarted();
                            }
                            else
                            {
                                await IsOpenEndedParkingStarted();
                            }
                        }
                        else
                        {
                            if (IsPassParking)
                            {
                                await IsPassParkingEnded();
                            }
                            else
                            {
                                await IsOpenEndedParkingEnded();
                            }
                        }
                    });
                }

                // Read right after the check is posted, so a check that later clears the flag
                // stops the timer on the following tick.
                return _runPollingTimer;
            });
        }

        /// <summary>
        /// Picks the drive-in label when waiting for a start and the drive-out label when waiting
        /// for an end.
        /// </summary>
        private void InitText()
        {
            DriveInOrOutText = IsStartParking ? TalsaliaResources.AsyncStartDriveInLabelText : TalsaliaResources.AsyncStopDriveOutLabelText;
        }

        /// <summary>
        /// The flags and IDs must already be set. IsModal is re-raised so bindings read the current
        /// navigation state.
        /// </summary>
        public async void Activate()
        {
            RaisePropertyChanged(() => IsModal);

            InitText();

            _runPollingTimer = true;

            if (IsStartParking)
            {
                if (IsPassParking)
                {
                    await IsPassParkingStarted();
                }
                else
                {
                    await IsOpenEndedParkingStarted();
                }
            }
            else
            {
                if (IsPassParking)
                {
                    await IsPassParkingEnded();
                }
                else
                {
                    await IsOpenEndedParkingEnded();
                }
            }

            // Also false if Deactivate or Cancel ran while the first check was awaited, so no
            // timer starts in that case.
            if (_runPollingTimer)
            {
                InitPollingTimer();
            }
        }

        /// <summary>
        /// Ends the timer at its next tick; a check already in progress still runs to completion.
        /// </summary>
        public void Deactivate()
        {
            _runPollingTimer = false;
        }

        /// <summary>
        /// Also stops polling when the view model is cleaned up, after the base cleanup runs.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _runPollingTimer = false;
        }
    }
}
