/*
 * Drives the screen shown when the backend cannot be reached. It holds an error code, maps it to a
 * localized message, and offers retry and call-us commands. Retry checks device connectivity first
 * and then probes a health-check URL. On success it hands control to App.SetupStartPage; on
 * failure it sets ErrorCode, whose setter refreshes ErrorMessage. IsBusy gates RetryCommand and
 * re-raises its CanExecuteChanged whenever the value changes.
 */
using GalaSoft.MvvmLight;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Talsalia.Service.Interface;
using Talsalia.Helpers;
using Talsalia.Resource;
using Plugin.Connectivity;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace Talsalia.ViewModel
{
    public class ServerUnavailableViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;
        private readonly IDialer _dialerService;

        private bool _isBusy;
        public ICommand RetryCommand { get; private set; }
        public ICommand CallUsCommand { get; private set; }

        /// <summary>
        /// The constructor's UpdateErrorMessage call shows the no-internet message until a caller
        /// assigns ErrorCode.
        /// </summary>
        private TalsaliaNetworkErrors _errorCode = TalsaliaNetworkErrors.NO_INTERNET_CONNECTION;

        public ServerUnavailableViewModel(INavigationService navigationService, IDialer dialerService)
        {
            _navigationService = navigationService;
            _dialerService = dialerService;

            UpdateErrorMessage();

            RetryCommand = new RelayCommand(RetryAction, () => !IsBusy);
            CallUsCommand = new RelayCommand(CallUsAction);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns false for an unchanged value, so CanExecuteChanged fires only on
                // real transitions, which disables or re-enables the retry button.
                if (Set(ref _isBusy, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(RetryCommand);
                }
            }
        }

        private string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set => Set(ref _errorMessage, value);
        }

        private string _stackTrace;
        public string StackTrace
        {
            get => _stackTrace;
            set => Set(ref _stackTrace, value);
        }

        public TalsaliaNetworkErrors ErrorCode
        {
            get => _errorCode;
            set
            {
                // Assigning the same code again leaves ErrorMessage untouched; Activate is what
                // forces a re-sync.
                if (Set(ref _errorCode, value))
                {
                    UpdateErrorMessage();
                }
            }
        }

        /// <summary>
        /// Because this is async void, exceptions cannot reach the command's caller, so the catch
        /// reports them instead. The IsBusy check also stops a second retry that arrives before
        /// CanExecute has been re-evaluated.
        /// </summary>
        private async void RetryAction()
        {
            Analytics.TrackEvent("ServerUnavailable.Retry", null);
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                var connectivityPlugin = CrossConnectivity.Current;

                // The health-check request is sent only when the device reports a network;
                // otherwise the code falls back to no-internet without a network call.
                if (connectivityPlugin.IsConnected)
                {
                    var internetService = SimpleIoc.Default.GetInstance<IInternetService>();

                    var serverReachable = await internetService.IsRemoteReachableAsync(Settings.HealthCheckUrl);

                    if (serverReachable)
                    {
                        await App.SetupStartPage();
                    }
                    else
                    {
                        this.ErrorCode = TalsaliaNetworkErrors.SERVER_UNAVAILABLE;
                    }
                }
                else
                {
                    ErrorCode = TalsaliaNetworkErrors.NO_INTERNET_CONNECTION;
                }
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e, null);
            }
            finally
            {
                // IsBusy is reset even after a failed probe or an exception, so retry becomes
                // available again.
                IsBusy = false;
            }
        }

        private void UpdateErrorMessage()
        {
            // Codes without a case leave ErrorMessage at its previous value.
            switch (ErrorCode)
            {
                case TalsaliaNetworkErrors.NO_INTERNET_CONNECTION:
                    ErrorMessage = TalsaliaResources.ConnectionErrorNoInternet;
                    break;
                case TalsaliaNetworkErrors.SERVER_UNAVAILABLE:
                    ErrorMessage = TalsaliaResources.ConnectionErrorServerUnavailable;
                    break;
 
                case TalsaliaNetworkErrors.SERVER_UNDER_MAINTENANCE:
                    ErrorMessage = TalsaliaResources.ConnectionErrorServerUnderMaintenance;
                    break;
            }
 
        }

        private void CallUsAction()
        {
            Analytics.TrackEvent("ServerUnavailable.CallUs", null);
            try
            {
                // A dialing failure is only reported to Crashes; the user sees no message.
                _dialerService.Dial(Settings.CustomerServicePhoneNumber);
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e, null);
            }
        }

        public void Activate()
        {
            UpdateErrorMessage();
        }

        public void Deactivate()
        {
        }
    }
}
