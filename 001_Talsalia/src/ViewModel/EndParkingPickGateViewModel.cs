/*
 * Ends a parking session by opening the exit gate the user picks, then routes the user according
 * to the server's answer. InitOpenEnded or InitReservation must run first to set the reservation
 * id, fill the gate list and set IsOpenEnded, which later chooses the follow-up path. Selecting a
 * gate calls the end-parking service; on success it loads the reservation's details and shows a
 * details page, or a waiting page for an asynchronous open-ended result. Failures show a dialog
 * that, except for the gate-loop error, offers to call support. IsBusy keeps a second tap from
 * starting another request while one is running.
 */
using GalaSoft.MvvmLight;
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ServiceInterface = Talsalia.Service.Interface;
using Microsoft.AppCenter.Analytics;
using GalaSoft.MvvmLight.Views;
using Talsalia.Service.Dto;
using Talsalia.Helpers;
using Microsoft.AppCenter.Crashes;
using GalaSoft.MvvmLight.Ioc;
using System.Threading.Tasks;
using Xamarin.Forms;
using Talsalia.Resource;
using Talsalia.Model;
using Talsalia.Messages;

namespace Talsalia.ViewModel
{
    public class EndParkingPickGateViewModel : ViewModelBase
    {
        #region Fields

        private readonly ServiceInterface.INavigationService _navigationService;
        private readonly ServiceInterface.IParkingService _parkingService;
        private readonly ServiceInterface.IOpenEndedParkingService _openEndedParkingService;
        private readonly IDialogService _dialogService;
        private readonly ServiceInterface.IDialer _dialerService;

        private bool _isBusy;
        /// <summary>
        /// Init clears and refills this same collection instead of replacing it, so a view bound to
        /// it sees each change through collection notifications.
        /// </summary>
        private ObservableCollection<string> _gateIdentificationList;
        private string _selectedGateIdentification;
        private long _reservationId;
        /// <summary>
        /// Chooses between the open-ended and the regular reservation follow-up in
        /// GateSelectAction.
        /// </summary>
        private bool _isOpenEnded;

        #endregion

        #region Commands

        public ICommand CancelCommand { get; private set; }

        public ICommand GateSelectCommand { get; private set; }

        #endregion Commands

        #region Constructor

        public EndParkingPickGateViewModel(ServiceInterface.INavigationService navigationService, ServiceInterface.IParkingService parkingService, ServiceInterface.IOpenEndedParkingService openEndedParkingService, IDialogService dialogService, ServiceInterface.IDialer dialerService)
        {
            _navigationService = navigationService;
            _parkingService = parkingService;
            _openEndedParkingService = openEndedParkingService;
            _dialogService = dialogService;
            _dialerService = dialerService;

            _gateIdentificationList = new ObservableCollection<string>();

            #region Init Commands

            CancelCommand = new RelayCommand(CancelAction, false);
            GateSelectCommand = new RelayCommand<string>(GateSelectAction, false);


            #endregion
        }

        #endregion

        #region Properties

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

        public bool IsOpenEnded
        {
            get { return _isOpenEnded; }
            set { Set(() => IsOpenEnded, ref _isOpenEnded, value); }
        }



        #endregion

        #region Methods

        public void InitOpenEnded(long reservationId, List<string> gateIdentifications)
        {
            // Fills the gates first, then marks the session as open-ended; InitReservation differs
            // only in setting the flag to false.
            Init(reservationId, gateIdentifications);
            IsOpenEnded = true;
        }

        public void InitReservation(long reservationId, List<string> gateIdentifications)
        {
            Init(reservationId, gateIdentifications);
            IsOpenEnded = false;
        }

        private void Init(long reservationId, List<string> gateIdentifications)
        {
            // Null is rejected, while an empty list is accepted and simply leaves the gate list
            // empty.
            if (gateIdentifications == null)
            {
                throw new ArgumentNullException("gateIdentifications", "GateIdentifications should be not null!");
            }

            ReservationId = reservationId;
            GateIdentificationList.Clear();
            foreach (string gateId in gateIdentifications)
            {
                GateIdentificationList.Add(gateId);
            }
        }

        #endregion

        #region Command Actions

        private async void CancelAction()
        {
            // The event is recorded before the busy check, so taps ignored during a request are
            // still counted.
            Analytics.TrackEvent("EndParkingPickGate.Cancel");
            if (IsBusy)
            {
                return;
            }

            // Cancel does nothing while a gate request runs, so this command cannot leave the page
            // mid-request.
            await _navigationService.PopAsync();
        }

        private async void GateSelectAction(string gateIdentification)
        {
            // The reservation and the tapped gate are logged before the busy check, so ignored
            // taps are counted too.
            Analytics.TrackEvent("EndParkingPickGate.Select", new Dictionary<string, string>()
            {
                { "ReservationId", ReservationId.ToString() },
                { "GateIdentification", gateIdentification }
            });
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                // Passes the stored session ticket with the reservation and the tapped gate; a
                // null result falls to the generic error dialog at the end.
                ParkingEndResultDto result = await _parkingService.EndParkingAsync(Settings.SessionTicket, ReservationId, gateIdentification);
                if (result != null)
                {
                    if (result.IsSuccessful)
                    {
                        if (IsOpenEnded)
                        {
                            // Open-ended sessions load their details from the open-ended service;
                            // a null response shows nothing further and leaves the user on this
                            // page.
                            OpenEndedReservationDetailsDto bookingDetails = await _openEndedParkingService.GetReservationDetailsAsync(Settings.SessionTicket, ReservationId);
                            if (bookingDetails != null)
                            {
                                // When the server flags the result as asynchronous, the user goes
                                // to the waiting page set up for ending (neither start nor pass
                                // parking) instead of booking details.
                                if (result.IsAsync)
                                {
                                    ViewModelLocator.ResetViewModel<WaitingToDriveThroughGateViewModel>();
                                    WaitingToDriveThroughGateViewModel vm = SimpleIoc.Default.GetInstance<WaitingToDriveThroughGateViewModel>();
                                    // The waiting view model takes the reservation id from the
                                    // result, not from this view model.
                                    vm.ReservationId = result.ReservationId;
                                    vm.IsStartParking = false;
                                    vm.IsPassParking = false;
                                    // IsBusy is cleared here, not only in finally, so it is
                                    // already off while the next page is shown; on iOS a 100 ms
                                    // delay follows before the push.
                                    IsBusy = false;
                                    if (Device.RuntimePlatform == Device.iOS)
                                    {
                                        await Task.Delay(100);
                                    }
                                    await _navigationService.PushAsync("WaitingToDriveThroughGatePage");
                                }
                                else
                                {
                                    // Asks the map to refresh its pins or zones with LocalizeUser
                                    // off before the details page is opened.
                                    MessagingCenter.Send(new InitMapMessage()
                                    {
                                        LocalizeUser = false,
                                        RefreshPinsOrZones = true
                                    }, "InitMap");
                                    OpenEndedReservationDetailsModel model = new OpenEndedReservationDetailsModel(bookingDetails);
                                    ViewModelLocator.ResetViewModel<OpenEndedBookingDetailsViewModel>();
                                    OpenEndedBookingDetailsViewModel vm = SimpleIoc.Default.GetInstance<OpenEndedBookingDetailsViewModel>();
                                    vm.Init(model);
                                    IsBusy = false;
                                    if (Device.RuntimePlatform == Device.iOS)
                                    {
                                        await Task.Delay(100);
                                    }
                                    // Pops back to the root first and then opens the details page
                                    // modally wrapped, so it sits on top of the root rather than
                                    // on this gate picker.
                                    await _navigationService.PopToRootAsync();
                                    await _navigationService.PushModalAndWrapAsync("OpenEndedBookingDetailsPage");
                                }
                            }
                        }
                        else
                        {
                            // Regular reservations skip the IsAsync check and always go to booking
                            // details once they load; a null details response leaves the user
                            // here.
                            ReservationDetailsDto bookingDetails = await _parkingService.GetReservationDetailsAsync(Settings.SessionTicket, ReservationId);
                            if (bookingDetails != null)
                            {
                                ReservationDetailsModel model = new ReservationDetailsModel(bookingDetails);
                                ViewModelLocator.ResetViewModel<BookingDetailsViewModel>();
                                BookingDetailsViewModel vm = SimpleIoc.Default.GetInstance<BookingDetailsViewModel>();
                                vm.Init(model);
                                IsBusy = false;
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    await Task.Delay(100);
                                }
                                await _navigationService.PopToRootAsync();
                                await _navigationService.PushModalAndWrapAsync("BookingDetailsPage");
                            }
                        }

                    }
                    else
                    {
                        // The gate-loop error gets a close-only dialog; every other error code
                        // also offers a call button.
                        if (result.ErrorCode == "error_open_gate_loop")
                        {
                            await _dialogService.ShowError(Helpers.ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), TalsaliaResources.OpenGateFailedMessageText, TalsaliaResources.CloseButtonText.ToUpperInvariant(), () => { });
                        }
                        else
                        {
                            // MvvmLight's ShowMessage resolves to true when the confirm button,
                            // here the call option, is pressed.
                            bool confirmed = await _dialogService.ShowMessage(Helpers.ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), TalsaliaResources.OpenGateFailedMessageText, TalsaliaResources.HelpOptionCallAsButtonText, TalsaliaResources.CloseButtonText.ToUpperInvariant(), (c) => { });
                            if (confirmed)
                            {
                                try
                                {
                                    // Prefers the support number returned with the result, falling
                                    // back to the configured customer service number when it is
                                    // null or empty.
                                    if (!string.IsNullOrEmpty(result.CompanyCustomerSupportPhone))
                                    {
                                        _dialerService.Dial(result.CompanyCustomerSupportPhone);
                                    }
                                    else
                                    {
                                        _dialerService.Dial(Settings.CustomerServicePhoneNumber);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A dialing failure is only reported to App Center; no further
                                    // dialog is shown.
                                    Crashes.TrackError(ex);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no result at all, the "error_unknown" text is shown and only the
                    // configured customer service number is offered.
                    bool confirmed = await _dialogService.ShowMessage(Helpers.ServerErrorMessages.GetLocalizedMessage("error_unknown"), TalsaliaResources.OpenGateFailedMessageText, TalsaliaResources.HelpOptionCallAsButtonText, TalsaliaResources.CloseButtonText.ToUpperInvariant(), (c) => { });
                    if (confirmed)
                    {
                        try
                        {
                            _dialerService.Dial(Settings.CustomerServicePhoneNumber);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the service calls or navigation are reported to App Center only;
                // the user sees no dialog for them.
                Crashes.TrackError(ex);
            }
            finally
            {
                // Clears IsBusy on every path, including those that already cleared it before
                // navigating.
                IsBusy = false;
            }
        }

        #endregion
    }
}
