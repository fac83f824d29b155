/*
 * Lets the user pick the gate through which a parking session starts, either an open-ended parking
 * at a position or an existing reservation. A caller first runs InitOpenEnded or InitReservation.
 * These store the mode, car, payment mode and required services, and fill the bound gate list.
 * Tapping a gate runs GateSelectCommand, which calls the matching service with the session ticket.
 * Depending on the result it opens the gate-waiting page, shows the position info page and returns
 * to the root, or shows an error that offers a call to support. IsBusy stops both commands from
 * running again while a start request is in progress.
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
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Views;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;
    using Talsalia.Helpers;
    using Talsalia.Messages;
    using Talsalia.Model;
    using Talsalia.Resource;
    using Talsalia.Service.Dto;
    using Talsalia.Service.Interface;
    using Service.Dto;
    using Xamarin.Forms;
    using INavigationService = Talsalia.Service.Interface.INavigationService;
    using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

    public class StartParkingPickGateViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IParkingService _parkingService;
        private readonly IOpenEndedParkingService _openEndedParkingService;
        private readonly IDialogService _dialogService;
        private readonly IDialer _dialerService;

        /// <summary>
        /// True from the start of a gate request until navigation begins or the request ends; both
        /// command handlers return early while it is set.
        /// </summary>
        private bool _isBusy;
        public ICommand CancelCommand { private set; get; }
        public ICommand GateSelectCommand { private set; get; }

        private ObservableCollection<string> _gateIdentificationList;
        private string _selectedGateIdentification;
        /// <summary>
        /// The reservation id is sent only in reservation mode and the position id only in
        /// open-ended mode, but the position id is also handed to the waiting page in both modes.
        /// </summary>
        private long _reservationId;
        private long _positionId;
        private bool _isOpenEnded = false;
        /// <summary>
        /// Created once in the constructor and then refilled in place by Init; it is sent only in
        /// open-ended mode.
        /// </summary>
        private List<int> _requiredServices;
        private PaymentMode _paymentMode;
        private long? _selectedCarId;

        public StartParkingPickGateViewModel(
            INavigationService navigationService,
            IParkingService parkingService,
            IOpenEndedParkingService openEndedParkingService,
            IDialogService dialogService,
            IDialer dialerService)
        {
            _navigationService = navigationService;
            _parkingService = parkingService;
            _openEndedParkingService = openEndedParkingService;
            _dialogService = dialogService;
            _dialerService = dialerService;

            // Both collections start empty so Init can clear and refill them without a null check.
            _requiredServices = new List<int> { };
            _gateIdentificationList = new ObservableCollection<string>();

            // Neither command has a canExecute predicate; reentry is blocked by the IsBusy checks
            // inside the handlers instead.
            CancelCommand = new RelayCommand(CancelAction, false);
            GateSelectCommand = new RelayCommand<string>(GateSelectAction, false);
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set { Set(() => IsBusy, ref _isBusy, value); }
        }

        public ObservableCollection<string> GateIdentificationList
        {
            get { return _gateIdentificationList; }
            set { Set(() => GateIdentificationList, ref _gateIdentificationList, value); }
        }

        public string SelectedGateIdentification
        {
            get { return _selectedGateIdentification; }
            set { Set(() => SelectedGateIdentification, ref _selectedGateIdentification, value); }
        }

        public long ReservationId
        {
            get { return _reservationId; }
            set { Set(() => ReservationId, ref _reservationId, value); }
        }

        public long PositionId
        {
            get { return _positionId; }
            set { Set(() => PositionId, ref _positionId, value); }
        }

        public bool IsOpenEnded
        {
            get { return _isOpenEnded; }
            set { Set(() => IsOpenEnded, ref _isOpenEnded, value); }
        }

        public List<int> RequiredServices
        {
            get { return _requiredServices; }
            set { Set(() => RequiredServices, ref _requiredServices, value); }
        }

        public long? SelectedCarId
        {
            get { return _selectedCarId; }
            set { Set(() => SelectedCarId, ref _selectedCarId, value); }
        }

        public PaymentMode PaymentMode
        {
            get { return _paymentMode; }
            set { Set(() => PaymentMode, ref _paymentMode, value); }
        }

        private async void CancelAction()
        {
            // The event is tracked before the busy check, so a tap during a running request is
            // still counted even though it does not navigate.
            Analytics.TrackEvent(AppCenterMessages.StartParkingPickGateCancel);

            if (IsBusy)
                return;
            await _navigationService.PopAsync();
        }

        private async void GateSelectAction(string gateIdentification)
        {
            // As with cancel, every tap is tracked with the mode and gate before the busy check,
            // including taps that are then ignored.
            Analytics.TrackEvent(AppCenterMessages.StartParkingPickGateSelect, new Dictionary<string, string>()
            {
                { "IsOpenEnded", IsOpenEnded.ToString() },
                { "GateIdentification", gateIdentification },
            });

            if (IsBusy)
                return;

            try
            {
                // Set inside the try so the finally always clears it, even when a service call
                // throws.
                IsBusy = true;

                ParkingStartResultDto startParkingResult;

                // Open-ended mode sends position, car, payment mode and required services;
                // reservation mode sends only the reservation and gate, so the car, payment mode
                // and services from Init are not used there.
                if (IsOpenEnded)
                {
                    startParkingResult = await _openEndedParkingService.StartParkingAsync(
                        Settings.SessionTicket,
                        PositionId,
                        SelectedCarId,
                        PaymentMode,
                        gateIdentification,
                        RequiredServices);
                }
                else
                {

                    startParkingResult = await _parkingService.StartParkingAsync(
                        Settings.SessionTicket,
                        ReservationId,
                        gateIdentification);
                }

                if (startParkingResult != null)
                {
                    if (startParkingResult.IsSuccessful)
                    {
                        // An async start goes to a page that waits for the gate pass; a sync start
                        // already returns the parking data and goes to the position info page.
                        if (startParkingResult.IsAsync)
                        {
                            // NOTE first time it causes crash for iOS 
                            // http://stackoverflow.com/questions/28986443/xamarin-ios-mvvmlight-navigation-application-crash

                            ViewModelLocator.ResetViewModel<WaitingToDriveThroughGateViewModel>();
                            // Resetting first makes GetInstance return a new view model, so
                            // nothing from an earlier visit remains before these three properties
                            // are set.
                            var vm = SimpleIoc.Default.GetInstance<WaitingToDriveThroughGateViewModel>();
                            vm.PositionId = PositionId;
                            vm.IsStartParking = true;
                            vm.IsPassParking = false;

                            // The busy flag is cleared here because the finally block runs only
                            // after the page push completes; on iOS a 100 ms delay is awaited
                            // before pushing.
                            IsBusy = false;
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                await Task.Delay(100);
                            }

                            await _navigationService.PushAsync("WaitingToDriveThroughGatePage");
                        }
                        else
                        { // if sync
                            // The position info view model is rebuilt and filled from the start
                            // result before its page is shown.
                            ViewModelLocator.ResetViewModel<PositionInfoViewModel>();
                            var vm = SimpleIoc.Default.GetInstance<PositionInfoViewModel>();
                            vm.Init(startParkingResult);

                            IsBusy = false;
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                await Task.Delay(100);
                            }

                            // The info page is pushed modally, then the stack beneath it is popped
                            // to root, and only then is the map told through the InitMap message
                            // to refresh its pins or zones.
                            await _navigationService.PushModalAndWrapAsync("PositionInfoPage");

                            await _navigationService.PopToRootAsync();

                            MessagingCenter.Send(new InitMapMessage
                            {
                                RefreshPinsOrZones = true
                            }, "InitMap");
                        }
                    }
                    else
                    {
                        // These two codes get an error dialog with only a close button and an
                        // empty callback; every other code offers a call to support.
                        if (startParkingResult.ErrorCode == "error_open_gate_loop"
                            || startParkingResult.ErrorCode == "error_position_unavailable")
                        {

                            await _dialogService
                                .ShowError(
                                ServerErrorMessages.GetLocalizedMessage(startParkingResult.ErrorCode),
                                TalsaliaResources.OpenGateFailedMessageText,
                                TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                                () =>
                                {
                                });
                        }
                        else
                        {

                            // ShowMessage yields true when the first button, the call option, is
                            // chosen; the callback is empty, so only the awaited result matters.
                            var confirmed = await _dialogService
                            .ShowMessage(
                                ServerErrorMessages.GetLocalizedMessage(startParkingResult.ErrorCode),
                                TalsaliaResources.OpenGateFailedMessageText,
                                TalsaliaResources.HelpOptionCallAsButtonText,
                                TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                                (c) =>
                                {
                                });

                            if (confirmed)
                            {
                                try
                                {
                                    // The company support phone from the result is preferred; a
                                    // null or empty value falls back to the number in settings.
                                    if (!string.IsNullOrEmpty(startParkingResult.CompanyCustomerSupportPhone))
                                    {
                                        _dialerService.Dial(startParkingResult.CompanyCustomerSupportPhone);
                                    }
                                    else
                                    {
                                        _dialerService.Dial(Settings.CustomerServicePhoneNumber);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failed dial is only logged and does not reach the outer
                                    // catch.
                                    Crashes.TrackError(e);
                                }
                            }
                        }
                    }
                }
                else
                {

                    // A null result is treated as an unknown error and offers the same call
                    // option.
                    var confirmed = await _dialogService
                        .ShowMessage(
                            ServerErrorMessages.GetLocalizedMessage("error_unknown"),
                            TalsaliaResources.OpenGateFailedMessageText,
                            TalsaliaResources.HelpOptionCallAsButtonText,
                            TalsaliaResources.CloseButtonText.ToUpperInvariant(),
                            (c) =>
                            {
                            });

                    // When confirmed, the dial uses the settings number whenever no support phone
                    // is available.
                    if (confirmed)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(startParkingResult?.CompanyCustomerSupportPhone))
                            {
                                _dialerService.Dial(startParkingResult.CompanyCustomerSupportPhone);
                            }
                            else
                            {
                                _dialerService.Dial(Settings.CustomerServicePhoneNumber);
                            }
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception from the services or navigation is only logged; the user sees no
                // dialog, and the finally still clears IsBusy.
                Crashes.TrackError(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Prepares an open-ended start at a parking position; ReservationId keeps whatever value
        /// it had and is not used in this mode.
        /// </summary>
        public void InitOpenEnded(
            long parkingPositionId,
            long? carId,
            PaymentMode paymentMode,
            List<string> gateIdentifications,
            List<int> requiredServices = null)
        {
            PositionId = parkingPositionId;
            IsOpenEnded = true;

            Init(
                carId,
                paymentMode,
                gateIdentifications,
                requiredServices);
        }

        /// <summary>
        /// Prepares the start of an existing reservation; PositionId is not set here and keeps any
        /// earlier value, which the async branch still passes to the waiting page.
        /// </summary>
        public void InitReservation(
            long reservationId,
            long? carId,
            PaymentMode paymentMode,
            List<string> gateIdentifications,
            List<int> requiredServices = null)
        {
            ReservationId = reservationId;
            IsOpenEnded = false;

            Init(
                carId,
                paymentMode,
                gateIdentifications,
                requiredServices);
        }

        /// <summary>
        /// Shared by both initializers. It copies the gates into the existing bound collection with
        /// Clear and Add, so views bound to GateIdentificationList receive change notifications on
        /// the same instance. A null gate list throws, while a null service list leaves
        /// RequiredServices empty. Example: gates [A, B] with services null give two selectable
        /// gates and no services.
        /// </summary>
        private void Init(
            long? carId,
            PaymentMode paymentMode,
            List<string> gateIdentifications,
            List<int> requiredServices = null)
        {
            if (gateIdentifications == null)
            {
                throw new ArgumentNullException("GateIdentifications should be not null!");
            }

            SelectedCarId = carId;
            PaymentMode = paymentMode;

            GateIdentificationList.Clear();
            foreach (var gateIdentification in gateIdentifications)
            {
                GateIdentificationList.Add(gateIdentification);
            }

            // RequiredServices is a plain List, so refilling it raises no notification; it is read
            // only when the start request is sent.
            RequiredServices.Clear();
            if (requiredServices != null)
            {
                foreach (var requiredService in requiredServices)
                {
                    RequiredServices.Add(requiredService);
                }
            }
        }
    }
}
