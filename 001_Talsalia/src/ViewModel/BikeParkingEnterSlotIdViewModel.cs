/*
 * Collects a three-digit bike slot number as three single-character fields and uses it to start a
 * bike parking session in a lot, or to stop the session tied to a reservation. A caller first
 * calls InitStart or InitStop to set the mode and its ids. The matching command then joins the
 * characters into SlotId and calls the bike parking service. IsBusy makes the start, stop and
 * payment-settings flows return early while another one is marked busy. Success returns to the
 * root page and signals the map to refresh; a stop also opens the booking details page. Start
 * errors about debt or a missing or expired card offer a jump to payment settings.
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
    public class BikeParkingEnterSlotIdViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IDialogService _dialogService;
        private readonly IBikeParkingService _bikeParkingService;
        private readonly IOpenEndedParkingService _openEndedParkingService;
        private readonly IProfileService _profileService;

        private bool _isBusy;
        private bool _isFormValid;
        private string _slotId;
        private bool _isStart;
        private long _parkingLotId;
        private long? _reservationId;
        /// <summary>
        /// Set only by InitStart and sent only with the start request.
        /// </summary>
        private PaymentMode _paymentMode;

        public ICommand StartBikeParkingCommand { get; }
        public ICommand StopBikeParkingCommand { get; }

        /// <summary>
        /// Each field holds one entered character. Any change that actually alters a value re-runs
        /// ValidateForm.
        /// </summary>
        private string _char01 = string.Empty;
        private string _char02 = string.Empty;
        private string _char03 = string.Empty;

        public string Char01
        {
            get => _char01;
            set
            {
                if (Set(() => Char01, ref _char01, value)) ValidateForm();
            }
        }
        public string Char02
        {
            get => _char02;
            set
            {
                if (Set(() => Char02, ref _char02, value)) ValidateForm();
            }
        }
        public string Char03
        {
            get => _char03;
            set
            {
                if (Set(() => Char03, ref _char03, value)) ValidateForm();
            }
        }
        /// <summary>
        /// True only when each of the three fields holds exactly one digit. ValidateForm recomputes
        /// it after every field change.
        /// </summary>
        public bool IsFormValid
        {
            get => _isFormValid;
            private set
            {
                if (Set(() => IsFormValid, ref _isFormValid, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(StartBikeParkingCommand);
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(StopBikeParkingCommand);
                }
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Changing IsBusy re-queries both commands, whose can-execute is IsBusy == false,
                // so their controls are disabled during a request.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(StartBikeParkingCommand);
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(StopBikeParkingCommand);
                }
            }
        }

        public string SlotId
        {
            get => _slotId;
            set => Set(() => SlotId, ref _slotId, value);
        }
        public bool IsStart
        {
            get => _isStart;
            set => Set(() => IsStart, ref _isStart, value);
        }
        public long ParkingLotId
        {
            get => _parkingLotId;
            set => Set(() => ParkingLotId, ref _parkingLotId, value);
        }
        public long? ReservationId
        {
            get => _reservationId;
            set => Set(() => ReservationId, ref _reservationId, value);
        }
        public PaymentMode PaymentMode
        {
            get => _paymentMode;
            set => Set(() => PaymentMode, ref _paymentMode, value);
        }

        public BikeParkingEnterSlotIdViewModel(IBikeParkingService bikeParkingService,
            INavigationService navigationService,
            IDialogService dialogService,
            IOpenEndedParkingService openEndedParkingService,
            IProfileService profileService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            _bikeParkingService = bikeParkingService;
            _openEndedParkingService = openEndedParkingService;
            _profileService = profileService;

            StartBikeParkingCommand = new RelayCommand(StartBikeParkingAction, () => IsBusy == false);
            StopBikeParkingCommand = new RelayCommand(StopBikeParkingAction, () => IsBusy == false);
        }

        /// <summary>
        /// Puts the page in start mode. The start request takes ParkingLotId and PaymentMode from
        /// the values set here.
        /// </summary>
        public void InitStart(long parkingLotId, bool companyPayment)
        {
            IsStart = true;
            ParkingLotId = parkingLotId;
            // The company pays when it is chosen; otherwise the driver's bank card does.
            PaymentMode = companyPayment ? PaymentMode.COMPANY : PaymentMode.BANK_CARD;
        }

        /// <summary>
        /// Puts the page in stop mode. StopBikeParkingAction does nothing beyond toggling IsBusy
        /// while ReservationId is null, so this call is what makes a stop possible.
        /// </summary>
        public void InitStop(long reservationId)
        {
            IsStart = false;
            ReservationId = reservationId;
        }

        private async void StartBikeParkingAction()
        {
            // Joins the fields in order, so "0", "4", "7" gives "047". This line and the analytics
            // event run even when the busy check below returns early.
            SlotId = ConcatenateSlotId();
            var eventData = new Dictionary<string, string> { { "ParkingLotId", ParkingLotId.ToString() }, { "SlotId", SlotId } };
            Analytics.TrackEvent("BikeParkingEnterSlotId.StartParking", eventData);

            if (IsBusy) return;
            try
            {
                IsBusy = true;

                // The slot id is sent as a string, so a leading zero such as in "047" is kept.
                var result = await _bikeParkingService.StartBikeParking(Settings.SessionTicket, ParkingLotId, SlotId, PaymentMode);
                if (result != null)
                {
                    if (result.IsSuccessful)
                    {
                        // Returns to the root first, then signals the map with RefreshPinsOrZones
                        // set.
                        await _navigationService.PopToRootAsync();
                        MessagingCenter.Send(new InitMapMessage { RefreshPinsOrZones = true }, "InitMap");
                    }
                    else
                    {
                        // IsBusy is cleared before the dialogs are shown. Otherwise
                        // OpenSettingsPayment, called from a dialog callback, would hit its own
                        // IsBusy guard and return if the callback ran before the finally block.
                        IsBusy = false;

                        switch (result.ErrorCode)
                        {
                            // Debt and card errors append a yes/no question, and a yes opens
                            // payment settings through OpenSettingsPayment. Any other error code
                            // just shows its localized text.
                            case "error_balance_negative":
                                await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode) + " " + TalsaliaResources.WouldYouLikeToPayOutYourDebtText,
                                                                TalsaliaResources.ErrorText,
                                                                TalsaliaResources.YesText.ToUpperInvariant(),
                                                                TalsaliaResources.NoText.ToUpperInvariant(),
                                                                async confirmed =>
                                                                {
                                                                    if (confirmed)
                                                                    {
                                                                        await OpenSettingsPayment();
                                                                    }
                                                                });
                                break;
                            case "error_bankcard_expired":
                            case "error_no_bankcard":
                                await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode) + " " + TalsaliaResources.WouldYouLikeToAddANewBankCardText,
                                                                TalsaliaResources.ErrorText,
                                                                TalsaliaResources.YesText.ToUpperInvariant(),
                                                                TalsaliaResources.NoText.ToUpperInvariant(),
                                                                async confirmed =>
                                                                {
                                                                    if (confirmed)
                                                                    {
                                                                        await OpenSettingsPayment();
                                                                    }
                                                                });
                                break;
                            default:
                                await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), TalsaliaResources.ErrorText);
                                break;
                        }
                    }
                }
                else
                {
                    // A null result is shown as the generic unknown error.
                    await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage("error_unknown"), TalsaliaResources.ErrorText);
                }
            }
            catch (Exception ex)
            {
                // Exceptions only go to crash tracking, so the user sees no dialog; the finally
                // block clears IsBusy.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void StopBikeParkingAction()
        {
            SlotId = ConcatenateSlotId();
            var eventData = new Dictionary<string, string> { { "ParkingLotId", ParkingLotId.ToString() }, { "SlotId", SlotId } };
            Analytics.TrackEvent("BikeParkingEnterSlotId.StopParking", eventData);
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                if (ReservationId != null)
                {
                    // The null check above makes the cast to long valid.
                    var result = await _bikeParkingService.StopBikeParking(Settings.SessionTicket, (long)ReservationId, SlotId);

                    if (result != null)
                    {
                        if (result.IsSuccessful)
                        {
                            // After a successful stop, the reservation details are fetched to
                            // build the summary page. If they come back null, the user stays on
                            // this page and no message is shown.
                            var bookingDetails = await _openEndedParkingService.GetReservationDetailsAsync(Settings.SessionTicket, (long)ReservationId);
                            if (bookingDetails != null)
                            {
                                MessagingCenter.Send(new InitMapMessage { RefreshPinsOrZones = true }, "InitMap");
                                var model = new OpenEndedReservationDetailsModel(bookingDetails);
                                // Resets the registered view model so a fresh instance is created,
                                // then initialises that instance with the details before the page
                                // that uses it is pushed.
                                ViewModelLocator.ResetViewModel<OpenEndedBookingDetailsViewModel>();
                                var vm = SimpleIoc.Default.GetInstance<OpenEndedBookingDetailsViewModel>();
                                vm.Init(model);
                                IsBusy = false; // Don't do this in finally block
                                                //workaround for Xamarin bug. Trying to Show Modal before pop animation has finished would otherwise fail
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    await Task.Delay(100);
                                }
                                await _navigationService.PopToRootAsync();
                                await _navigationService.PushModalAndWrapAsync("OpenEndedBookingDetailsPage");
                            }
                        }
                        else
                        {
                            // Only an invalid-position error gets its own text. Every other
                            // failure code shows the generic unknown error.
                            if (result.ErrorCode == "error_invalid_position_id")
                            {
                                await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), TalsaliaResources.ErrorText);
                            }
                            else
                            {
                                await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage("error_unknown"), TalsaliaResources.ErrorText);
                            }
                        }
                    }
                    else
                    {
                        await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage("error_unknown"), TalsaliaResources.ErrorText);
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
        /// Fetches the payment profile, puts it on a freshly reset SettingsPaymentsViewModel and
        /// pushes the payment settings page; if the fetch returns null, nothing opens. Because of
        /// its IsBusy guard, it only proceeds when no start or stop request is still marked busy.
        /// </summary>
        private async Task OpenSettingsPayment()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                var payment = await _profileService.GetProfilePaymentAsync(Settings.SessionTicket);
                if (payment != null)
                {
                    var model = new ProfilePaymentModel(payment);
                    ViewModelLocator.ResetViewModel<SettingsPaymentsViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<SettingsPaymentsViewModel>();
                    vm.PaymentData = model;
                    await _navigationService.PushAsync("SettingsPaymentPage");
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

        private string ConcatenateSlotId()
        {
            return Char01 + Char02 + Char03;
        }

        private void ValidateForm()
        {
            // For example, "1", "2", "" is invalid because the last field is empty, while "1",
            // "2", "3" is valid.
            IsFormValid = IsValidDigit(Char01) && IsValidDigit(Char02) && IsValidDigit(Char03);
        }

        /// <summary>
        /// Rejects null, blank and multi-character input. char.IsDigit accepts any Unicode decimal
        /// digit, not only ASCII 0–9.
        /// </summary>
        private static bool IsValidDigit(string value)
        {
            return !string.IsNullOrWhiteSpace(value)
                         && value.Length == 1
                         && char.IsDigit(value, 0);
        }
    }
}
