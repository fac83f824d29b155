/*
 * Opens a gate for a parking pass after the user picks a gate, then moves the app on according to
 * the server's answer. A caller sets PassId and SelectedCarId before use. GateSelectAction sends
 * them, the chosen gate identification and the session ticket to the pass service. A successful
 * result leads to one of four follow-up screens, chosen by whether the reservation is new and
 * whether the gate opens asynchronously; each follow-up view model is reset and filled before its
 * page is pushed. Failures show a localized error, most with an offer to call support, and IsBusy
 * keeps taps and cancels from overlapping a request.
 */
namespace Talsalia.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Ioc;
    using IDialogService = GalaSoft.MvvmLight.Views.IDialogService;
    using Helpers;
    using Messages;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;
    using Model;
    using Resource;
    using Service.Dto;
    using Service.Interface;
    using Xamarin.Forms;
    using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

    /// <summary>
    /// View Model for Pass Open Gate page
    /// </summary>
    public class PassOpenGateViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly IPassService _passService;
        readonly IDialogService _dialogService;
        /// <summary>
        /// Used only to place the support call offered after a failed gate opening.
        /// </summary>
        readonly IDialer _dialerService;

        /// <summary>
        /// True while a gate request runs; both command handlers return early while it is set.
        /// </summary>
        bool _isBusy;
        ObservableCollection<string> _gateIdentificationList;
        string _selectedGateIdentification;
        /// <summary>
        /// Sent to the gate request, logged with the select event and copied into the waiting view
        /// model.
        /// </summary>
        long _passId;
        /// <summary>
        /// Optional car forwarded unchanged to OpenGateAsync, null included.
        /// </summary>
        long? _selectedCarId;
        string _lotName;

        /// <summary>
        /// Cancel button click command
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Selecting a gate from the list
        /// </summary>
        public ICommand GateSelectCommand { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Talsalia.ViewModel.PassOpenGateViewModel"/> class
        /// </summary>
        /// <param name="navigationService">Navigation service</param>
        /// <param name="passService">Pass service</param>
        /// <param name="dialogService">Dialog service</param>
        /// <param name="dialerService">Dialer service</param>
        public PassOpenGateViewModel(INavigationService navigationService, IPassService passService, IDialogService dialogService, IDialer dialerService)
        {
            _navigationService = navigationService;
            _passService = passService;
            _dialogService = dialogService;
            _dialerService = dialerService;

            // Starts empty; this class adds no items to it itself.
            _gateIdentificationList = new ObservableCollection<string>();

            CancelCommand = new RelayCommand(CancelAction);
            // The command parameter carries the chosen gate identification straight into
            // GateSelectAction.
            GateSelectCommand = new RelayCommand<string>(GateSelectAction);
        }

        /// <summary>
        /// Determines whether current view model is busy or available for a new action
        /// </summary>
        public bool IsBusy
        {
            get { return this._isBusy; }
            private set { Set(() => IsBusy, ref this._isBusy, value); }
        }

        /// <summary>
        /// List of gate identifications
        /// </summary>
        public ObservableCollection<string> GateIdentificationList
        {
            get => _gateIdentificationList;
            set => Set(() => GateIdentificationList, ref _gateIdentificationList, value);
        }

        /// <summary>
        /// Getting or setting selected gate identification
        /// </summary>
        public string SelectedGateIdentification
        {
            get => _selectedGateIdentification;
            set => Set(() => SelectedGateIdentification, ref _selectedGateIdentification, value);
        }

        /// <summary>
        /// Getting or setting pass id
        /// </summary>
        public long PassId
        {
            get => _passId;
            set => Set(() => PassId, ref _passId, value);
        }

        /// <summary>
        /// Gets or sets the selected car.
        /// </summary>
        /// <value>The selected car.</value>
        public long? SelectedCarId
        {
            get => _selectedCarId;
            set => Set(() => SelectedCarId, ref _selectedCarId, value);
        }

        /// <summary>
        /// Gets or sets the lot name.
        /// </summary>
        /// <value>The lot name.</value>
        public string LotName
        {
            get => _lotName;
            set => Set(() => LotName, ref _lotName, value);
        }

        /// <summary>
        /// Cancel button action
        /// </summary>
        async void CancelAction()
        {
            // The event is logged before the busy check, so cancels ignored during a gate request
            // are still counted.
            Analytics.TrackEvent("PassOpenGatePickGate.Cancel");

            // While a request is in progress the page stays on the stack, so GateSelectAction can
            // still finish its own navigation from here.
            if (IsBusy)
                return;

            await _navigationService.PopAsync();
        }

        /// <summary>
        /// Gate select action
        /// </summary>
        async void GateSelectAction(string gateIdentification)
        {
            // Logged before the busy check, with the pass id and the gate identification taken
            // from the command parameter.
            Analytics.TrackEvent("PassOpenGatePickGate.Select", new Dictionary<string, string>
            {
                { "PassId", PassId.ToString() },
                { "GateIdentification", gateIdentification }
            });

            if (IsBusy)
                return;

            try
            {
                // Set before the first await, so a second tap during the request meets the check
                // above and returns.
                IsBusy = true;

                // IsSuccessful, IsNewReservation and IsAsync on the result choose among four
                // follow-ups below; ErrorCode and CompanyCustomerSupportPhone are used only on
                // failure.
                var result = await _passService.OpenGateAsync(Settings.SessionTicket, PassId, SelectedCarId, gateIdentification);

                if (result != null)
                {
                    if (result.IsSuccessful)
                    {
                        if (result.IsNewReservation)
                        {
                            // New reservation with asynchronous opening: the waiting page is shown
                            // with IsStartParking true and no reservation id.
                            if (result.IsAsync)
                            {
                                // The target view model is reset, fetched from the container and
                                // filled before the page that binds to it is pushed.
                                ViewModelLocator.ResetViewModel<WaitingToDriveThroughGateViewModel>();
                                var vm = SimpleIoc.Default.GetInstance<WaitingToDriveThroughGateViewModel>();
                                vm.PassId = PassId;
                                vm.IsStartParking = true;
                                vm.IsPassParking = true;

                                // Cleared before navigating and not only in finally, so the flag
                                // is already false while this page sits under the pushed one.
                                IsBusy = false;

                                if (Device.RuntimePlatform == Device.iOS) // HACK for iOS https://bugzilla.xamarin.com/show_bug.cgi?id=47068
                                {
                                    // A short pause on iOS only, before the push that follows.
                                    await Task.Delay(100);
                                }

                                await _navigationService.PushAsync("WaitingToDriveThroughGatePage");
                            }
                            else
                            {
                                // New reservation opened synchronously: the whole result goes to
                                // PositionInfoViewModel.Init.
                                ViewModelLocator.ResetViewModel<PositionInfoViewModel>();
                                var vm = SimpleIoc.Default.GetInstance<PositionInfoViewModel>();
                                vm.Init(result);

                                IsBusy = false;

                                if (Device.RuntimePlatform == Device.iOS) // HACK for iOS https://bugzilla.xamarin.com/show_bug.cgi?id=47068
                                {
                                    await Task.Delay(100);
                                }

                                // The position page is shown modally first, then this navigation
                                // stack is popped to its root underneath it.
                                await _navigationService.PushModalAndWrapAsync("PositionInfoPage");

                                await _navigationService.PopToRootAsync();

                                // Init map message here because of unknown reason calling it before PushModalAndWrapAsync doesn't work
                                MessagingCenter.Send(new InitMapMessage { RefreshPinsOrZones = true }, "InitMap");
                            }
                        }
                        else
                        {
                            // Existing reservation with asynchronous opening: the waiting page
                            // receives the reservation id when the server returned one, and
                            // IsStartParking false.
                            if (result.IsAsync)
                            {
                                ViewModelLocator.ResetViewModel<WaitingToDriveThroughGateViewModel>();
                                var vm = SimpleIoc.Default.GetInstance<WaitingToDriveThroughGateViewModel>();
                                if (result.ReservationId.HasValue)
                                {
                                    vm.ReservationId = result.ReservationId.Value;
                                }
                                vm.PassId = PassId;
                                vm.IsStartParking = false;
                                vm.IsPassParking = true;

                                IsBusy = false;

                                if (Device.RuntimePlatform == Device.iOS) // HACK for iOS https://bugzilla.xamarin.com/show_bug.cgi?id=47068
                                {
                                    await Task.Delay(100);
                                }

                                await _navigationService.PushAsync("WaitingToDriveThroughGatePage");
                            }
                            else
                            {
                                // Existing reservation opened synchronously: the map is refreshed
                                // first, then the reservation details are loaded and shown.
                                MessagingCenter.Send(new InitMapMessage { RefreshPinsOrZones = true }, "InitMap");

                                var passReservationDetails = await _passService.GetReservationDetails(Settings.SessionTicket, result.ReservationId.Value);
                                // A null details result means no navigation; the method ends with
                                // IsBusy cleared in finally.
                                if (passReservationDetails != null)
                                {
                                    var model = new PassReservationDetailsModel(passReservationDetails);
                                    ViewModelLocator.ResetViewModel<PassBookingDetailsViewModel>();
                                    var vm = SimpleIoc.Default.GetInstance<PassBookingDetailsViewModel>();
                                    vm.Init(model);

                                    IsBusy = false;

                                    if (Device.RuntimePlatform == Device.iOS) // HACK for iOS https://bugzilla.xamarin.com/show_bug.cgi?id=47068
                                    {
                                        await Task.Delay(100);
                                    }

                                    // Popping to root before the modal push leaves the details
                                    // page over the root page instead of over this one.
                                    await _navigationService.PopToRootAsync();
                                    await _navigationService.PushModalAndWrapAsync("PassBookingDetailsPage");
                                }
                            }
                        }
                    }
                    else
                    {
                        // These two codes get only a Close button; every other error code also
                        // offers a call to support.
                        if (result.ErrorCode == "error_open_gate_loop" || result.ErrorCode == "error_no_free_position")
                        {
                            await _dialogService.ShowError(
                                ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                                TalsaliaResources.OpenGateFailedMessageText,
                                TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                                () => { });
                        }
                        else
                        {
                            var confirmed = await _dialogService.ShowMessage(
                                ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                                TalsaliaResources.OpenGateFailedMessageText,
                                TalsaliaResources.HelpOptionCallAsButtonText,
                                TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                                c => { });

                            // confirmed is true when the user picks the call button, the confirm
                            // button passed to ShowMessage.
                            if (confirmed)
                            {
                                try
                                {
                                    // The company support number from the result is preferred; a
                                    // null or empty one falls back to the number in Settings.
                                    if (!String.IsNullOrEmpty(result.CompanyCustomerSupportPhone))
                                    {
                                        _dialerService.Dial(result.CompanyCustomerSupportPhone);
                                    }
                                    else
                                    {
                                        _dialerService.Dial(Settings.CustomerServicePhoneNumber); // fallback to talsalia phone number
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    // A failing dial is reported to crash tracking and does not
                                    // reach the outer catch.
                                    Crashes.TrackError(ex2);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A null result is shown as an unknown error, with the same offer to call
                    // support.
                    var confirmed = await _dialogService.ShowMessage(
                        ServerErrorMessages.GetLocalizedMessage("error_unknown"),
                        TalsaliaResources.OpenGateFailedMessageText,
                        TalsaliaResources.HelpOptionCallAsButtonText,
                        TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                        c => { });

                    if (confirmed)
                    {
                        try
                        {
                            // result is null on this path, so the check always fails and the
                            // number from Settings is dialed.
                            if (!String.IsNullOrEmpty(result?.CompanyCustomerSupportPhone))
                            {
                                _dialerService.Dial(result.CompanyCustomerSupportPhone);
                            }
                            else
                            {
                                _dialerService.Dial(Settings.CustomerServicePhoneNumber); // fallback to talsalia phone number
                            }
                        }
                        catch (Exception ex2)
                        {
                            Crashes.TrackError(ex2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the service, dialogs or navigation are reported here and never
                // leave this async void handler.
                Crashes.TrackError(ex);
            }
            finally
            {
                // Runs after every path, including an exception, so the busy flag cannot stay set.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Cleanup when page destroy
        /// </summary>
        public override void Cleanup()
        {
            // Adds nothing to the MVVM Light base cleanup.
            base.Cleanup();
        }
    }
}
