/*
 * Runs a bank-card registration screen. On construction it starts a background fetch of a
 * registration URL model. When the start-polling command fires with a reference id, it repeatedly
 * asks the profile service for that card's registration status and shows the progress in
 * StatusMessage. Each polling run gets its own CancellationTokenSource, which the skip dialog and
 * Deactivate cancel to stop the loop. However polling ends (success, error reply, timeout,
 * cancellation or exception), the screen waits two seconds and then closes its modal page; only on
 * success does it also broadcast a registration-complete message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Xamarin.Forms;
using INavigationService = Talsalia.Service.Interface.INavigationService;

namespace Talsalia.ViewModel
{
    public class AddCreditCardViewModel : ViewModelBase, INavigable
    {
        /// <summary>
        /// Limit on in-progress replies. The counter is compared after it is incremented, so the
        /// loop stops after the 41st in-progress reply, which is 41 × 3 = 123 seconds of delays.
        /// </summary>
        private const int MAX_NUMBER_OF_POLLING_ATTEMPTS = 40;
        /// <summary>
        /// Seconds to wait after each in-progress reply. The wait observes the cancellation token,
        /// so a cancel interrupts it.
        /// </summary>
        private const int DELAY_BETWEEN_POLLING_ATTEMPTS = 3;

        private readonly INavigationService _navigationService;
        private readonly IProfileService _profileService;

        private readonly IDialogService _dialogService;

        public ICommand SkipCommand { get; private set; }
        public ICommand StartPollingCommand { get; private set; }

        private string _url;
        private BankCardRegistrationUrlModel _bankCardRegistrationUrlModel;

        private bool _pollingInProgress;
        private string _statusMessage;

        private bool _hasBankcard;

        /// <summary>
        /// Replaced by each StartPollingAction and null until polling first starts. SkipAction and
        /// Deactivate stop a running poll by cancelling this source.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public AddCreditCardViewModel(INavigationService navigationService,
            IProfileService profileService,
            IDialogService dialogService)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _dialogService = dialogService;

            SkipCommand = new RelayCommand(SkipAction);
            // The reference id arrives as the command parameter. The command is disabled while a
            // poll runs, and the PollingInProgress setter re-raises CanExecuteChanged so bound
            // controls re-query it.
            StartPollingCommand = new RelayCommand<string>(StartPollingAction, refID => PollingInProgress == false);

            // Fire-and-forget: the constructor returns before the URL model arrives. A failure
            // only goes to crash tracking, and BankCardRegistrationUrlModel stays null.
            GetBankCardRegistrationUrlAction();
        }

        public string Url
        {
            get
            {
                // Built from the current server address and session ticket the first time it is
                // read while blank. After that, later changes to Settings are not reflected.
                if (string.IsNullOrWhiteSpace(_url))
                {
                    _url = string.Format("{0}payment/registercard?ticket={1}", Settings.ServerUrl, Settings.SessionTicket);
                }
                return _url;
            }
            set { Set(() => Url, ref _url, value); }
        }

        public BankCardRegistrationUrlModel BankCardRegistrationUrlModel
        {
            get { return _bankCardRegistrationUrlModel; }
            set { Set(() => BankCardRegistrationUrlModel, ref _bankCardRegistrationUrlModel, value); }
        }

        public bool PollingInProgress
        {
            get { return _pollingInProgress; }
            set
            {
                if (Set(() => PollingInProgress, ref _pollingInProgress, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(StartPollingCommand);
                }
            }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set { Set(() => StatusMessage, ref _statusMessage, value); }
        }

        public bool HasBankcard
        {
            get { return _hasBankcard; }
            set { Set(() => HasBankcard, ref _hasBankcard, value); }
        }

        private async void SkipAction()
        {
            Analytics.TrackEvent("AddCreditCard.Skip");

            // Picks one of two confirmation wordings, depending on whether the user already has a
            // card.
            string message = HasBankcard ? TalsaliaResources.ConfirmSkipAddBankCardText : TalsaliaResources.ConfirmSkipAddBankCardTextNoBankcard;

            await _dialogService.ShowMessage(message,
                TalsaliaResources.ConfirmationText,
                TalsaliaResources.SkipButtonText,
                TalsaliaResources.CancelButtonText, async cancelPooling =>
                {
                    // When Skip is confirmed during polling, only the token is cancelled.
                    // StartPollingAction then catches the cancellation, shows the cancelled status
                    // and pops the modal itself. With no poll running, the page is popped here
                    // directly.
                    if (cancelPooling)
                    {
                        if (PollingInProgress)
                        {
                            _cancellationTokenSource.Cancel();
                        }
                        else
                        {
                            await _navigationService.PopModalAsync();
                        }
                    }
                });
        }

        private async void GetBankCardRegistrationUrlAction()
        {
            try
            {
                var result = await _profileService.GetBankcardRegistrationUrlAsync(Settings.SessionTicket);

                // A null result leaves the current model unchanged.
                if (result != null)
                {
                    BankCardRegistrationUrlModel = new BankCardRegistrationUrlModel(result);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void StartPollingAction(string refId)
        {
            var validBankcard = false;

            try
            {
                PollingInProgress = true;
                StatusMessage = TalsaliaResources.BankCardPollingMessage;

                _cancellationTokenSource = new CancellationTokenSource();

                // A cancel arrives as OperationCanceledException from
                // ThrowIfCancellationRequested, or as its subclass TaskCanceledException from
                // Task.Delay. Both are handled by the first catch.
                validBankcard = await DoPolling(refId, _cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                StatusMessage = TalsaliaResources.BankCardPollingCancelled;
            }
            catch (Exception ex)
            {
                StatusMessage = TalsaliaResources.BankCardPollingFailed;
                Crashes.TrackError(ex);
            }

            // Make sure that the user sees the status message before closing
            await Task.Delay(TimeSpan.FromSeconds(2));

            // The pop is queued on the main thread and not awaited, so the completion message
            // below can be sent before the page has actually closed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await _navigationService.PopModalAsync();
            });

            if (validBankcard)
            {
                MessagingCenter.Send(new BankCardRegistrationMessage(), "BankCardRegistrationComplete");
            }
        }

        private async Task<bool> DoPolling(string refId, CancellationToken cancellationToken)
        {
            var numberOfAttempts = 0;
            var keepPolling = true;
            var validBankcard = false;

            while (keepPolling)
            {
                // Checked before each status call, so a cancel issued during a service call only
                // takes effect on the next pass.
                cancellationToken.ThrowIfCancellationRequested();

                var pollResult = await _profileService.CheckBankcardRegistrationStatusAsync(Settings.SessionTicket, refId);

                switch (pollResult.Result)
                {
                    case BankCardRegistrationResult.Successful:
                        StatusMessage = TalsaliaResources.BankCardPollingDone;
                        keepPolling = false;
                        validBankcard = true;
                        break;
                    case BankCardRegistrationResult.Error:
                        StatusMessage = TalsaliaResources.BankCardPollingFailed;
                        keepPolling = false;
                        break;
                    case BankCardRegistrationResult.InProgress:
                    default:
                        // The count is shown before it is incremented, so the user sees (0/40) up
                        // to (40/40).
                        StatusMessage = string.Format(TalsaliaResources.BankCardPollingMessage + " ({0}/{1})", numberOfAttempts, MAX_NUMBER_OF_POLLING_ATTEMPTS);
                        await Task.Delay(TimeSpan.FromSeconds(DELAY_BETWEEN_POLLING_ATTEMPTS), cancellationToken);
                        numberOfAttempts++;

                        if (numberOfAttempts > MAX_NUMBER_OF_POLLING_ATTEMPTS)
                        {
                            keepPolling = false;
                        }
                        break;
                }
            }

            // On the timeout path this replaces the last in-progress text with the failure text.
            // On the Error path it sets the same text again.
            if (validBankcard == false)
            {
                StatusMessage = TalsaliaResources.BankCardPollingFailed;
            }

            return validBankcard;
        }

        public void Deactivate()
        {
            // Stops a running poll when the page is left, so the loop does not keep calling the
            // service. Cancellation is skipped if Skip already requested it.
            if (PollingInProgress)
            {
                if (_cancellationTokenSource.IsCancellationRequested == false)
                {
                    _cancellationTokenSource.Cancel();
                }
            }
        }

        public void Activate()
        {
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
