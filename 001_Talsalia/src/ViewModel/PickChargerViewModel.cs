/*
 * Shows the chargers of one result as selectable rows with their prices, and starts a charging
 * session on the charger the user picks. A caller fills the rows, car id and payment mode through
 * Init. The select command then sends those values, with the session ticket, to the charger
 * service. On success it resets and fills the ongoing-charging view model and moves the navigation
 * stack to that page. On failure it shows a localized server message, and for balance or bank card
 * errors it offers to open the payment settings page. IsBusy is shared by the select and payment
 * actions, and makes repeated taps return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Talsalia.Resource;
using GalaSoft.MvvmLight.Ioc;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    public class PickChargerViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IChargerService _chargerService;
        private readonly IDialogService _dialogService;
        private readonly IProfileService _profileService;

        /// <summary>
        /// Set while a start-charging or payment-settings request runs. Cancel, select and
        /// OpenSettingsPayment all return early while it is true.
        /// </summary>
        private bool _isBusy;
        public ICommand CancelCommand { get; private set; }
        public ICommand ChargerSelectCommand { get; private set; }

        /// <summary>
        /// Created once in the constructor. Init clears and refills this same instance rather than
        /// replacing it, so bound views get collection change notifications.
        /// </summary>
        private ObservableCollection<PickChargerRowModel> _chargerList;
        private string _selectedChargerIdentification;
        private PaymentMode _paymentMode;
        private long? _selectedCarId;

        #region Contructors

        public PickChargerViewModel(INavigationService navigationService, IChargerService chargerService, IDialogService dialogService, IProfileService profileService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            _chargerService = chargerService;
            _profileService = profileService;
            _chargerList = new ObservableCollection<PickChargerRowModel>();

            CancelCommand = new RelayCommand(CancelAction);
            // The command parameter is the charger id of the tapped row, passed as a long.
            ChargerSelectCommand = new RelayCommand<long>(ChargerSelectAction);
        }

        #endregion Constructors

        #region Properties

        public bool IsBusy
        {
            get { return _isBusy; }
            private set { Set(() => IsBusy, ref _isBusy, value); }
        }
        public ObservableCollection<PickChargerRowModel> ChargerList
        {
            get { return _chargerList; }
            set { Set(() => ChargerList, ref _chargerList, value); }
        }
        public string SelectedChargerIdentification
        {
            get { return _selectedChargerIdentification; }
            set { Set(() => SelectedChargerIdentification, ref _selectedChargerIdentification, value); }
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

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Rebuilds the rows from dto. Each charger becomes one row, and each of its prices becomes
        /// one price line titled as title plus unit in parentheses; for example, title Energy with
        /// unit kWh shows as Energy (kWh). The car id and payment mode are kept for the later
        /// StartCharging call, which reads them from these properties.
        /// </summary>
        public void Init(ChargerListResultDto dto, long? carId, PaymentMode paymentMode)
        {
            ChargerList.Clear();
            foreach (var charger in dto.Chargers)
            {
                var row = new PickChargerRowModel()
                {
                    ChargerId = charger.ChargerId,
                    Identification = charger.Identification,
                    ChargerPlugType = charger.PlugType,
                    IsCableAttached = charger.IsCableAttached,
                    ChargerMaxPower = charger.Power,
                    Occupied = charger.Occupied,
                };

                foreach (var price in charger.Pricing)
                {
                    row.Pricing.Add(new ChargingPriceRowModel()
                    {
                        Title = String.Format("{0} ({1})", price.Title, price.Unit),
                        GrossAmount = price.GrossAmount,
                        Unit = price.Unit
                    });
                }

                // A service fee line is added only when at least one price of this charger is
                // above zero and the fee is also above zero, so chargers with only zero prices
                // show no fee. The fee line has no unit.
                if(charger.Pricing.Any(p => p.GrossAmount > 0) && dto.ServiceFee > 0)
                {
                    var labelText = TalsaliaResources.ServiceFeeLabelText;
                    row.Pricing.Add(new ChargingPriceRowModel()
                    {
                        Title = labelText.First().ToString().ToUpper() + labelText.Substring(1).ToLower(),
                        GrossAmount = dto.ServiceFee,
                    });
                }

                ChargerList.Add(row);
            }

            SelectedCarId = carId;
            PaymentMode = paymentMode;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Pops this page unless a request is running. The event is tracked before the busy check,
        /// so ignored taps are logged too.
        /// </summary>
        private async void CancelAction()
        {
            Analytics.TrackEvent("PickCharger.Cancel");

            if (IsBusy) return;
            await _navigationService.PopAsync();
        }

        private async void ChargerSelectAction(long chargerId)
        {
            // The carId entry is null when no car was chosen.
            Analytics.TrackEvent("PickCharger.Select", new Dictionary<string, string>
            {
                { "chargerId", chargerId.ToString() },
                { "carId", SelectedCarId?.ToString() },
                { "paymentMode", this.PaymentMode.ToString() },
            });

            if (IsBusy) return;
            try
            {
                IsBusy = true;

                // A null result is shown as the unknown-error message below. An exception is sent
                // to crash tracking and shows no dialog.
                var result = await _chargerService.StartCharging(Settings.SessionTicket, chargerId, SelectedCarId, PaymentMode);

                if (result != null)
                {
                    if (result.IsSuccessful)
                    {
                        // The ongoing-charging view model is reset first so it holds nothing from
                        // an earlier session, then given the new process id and position before
                        // its page is shown.
                        ViewModelLocator.ResetViewModel<OngoingChargingViewModel>();
                        var vm = SimpleIoc.Default.GetInstance<OngoingChargingViewModel>();
                        vm.ChargingProcessId = result.ChargingProcessId.Value;
                        vm.PositionIdentification = result.PositionIdentification;

                        // Cleared before navigating so this page is not left busy while the stack
                        // changes; the finally block clears it again.
                        IsBusy = false;

                        // On iOS a 100 ms pause runs before the pop-to-root and the modal push.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            await System.Threading.Tasks.Task.Delay(100);
                        }

                        // Pages above the root, including this one, are removed first; then the
                        // ongoing-charging page is pushed modally over the root.
                        await _navigationService.PopToRootAsync();
                        await _navigationService.PushModalAndWrapAsync("OngoingChargingPage");
                    }
                    else
                    {
                        // Cleared before the dialog so that OpenSettingsPayment, called from the
                        // dialog callback, passes its own busy check.
                        IsBusy = false;

                        // This error code and the bank card codes below get the localized server
                        // message joined by a space to a yes/no question. Answering yes opens the
                        // payment settings.
                        if (result.ErrorCode == "error_balance_negative")
                        {
                            var message = string.Format("{0} {1}",
                                                            ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                                                            TalsaliaResources.WouldYouLikeToPayOutYourDebtText);

                            await _dialogService.ShowMessage(message,
                                TalsaliaResources.StartChargingFailedMessageText,
                                TalsaliaResources.YesText.ToUpperInvariant(),
                                TalsaliaResources.NoText.ToUpperInvariant(),
                                async confirmed =>
                            {
                                if (confirmed)
                                {
                                    await OpenSettingsPayment();
                                }
                            });
                        }
                        else if (result.ErrorCode == "error_bankcard_expired" ||
                                result.ErrorCode == "error_no_bankcard")
                        {
                            var message = string.Format("{0} {1}",
                                                            ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                                                            TalsaliaResources.WouldYouLikeToAddANewBankCardText);

                            await _dialogService.ShowMessage(message,
                                TalsaliaResources.StartChargingFailedMessageText,
                                TalsaliaResources.YesText.ToUpperInvariant(),
                                TalsaliaResources.NoText.ToUpperInvariant(),
                                async confirmed =>
                                {
                                    if (confirmed)
                                    {
                                        await OpenSettingsPayment();
                                    }
                                });
                        }
                        else
                        {
                            // Any other error code shows only its localized message, with no
                            // follow-up action.
                            await _dialogService.ShowMessage(
                                ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                                TalsaliaResources.StartChargingFailedMessageText);
                        }
                    }
                }
                else
                {
                    await _dialogService.ShowMessage(
                        ServerErrorMessages.GetLocalizedMessage("error_unknown"),
                        TalsaliaResources.StartChargingFailedMessageText);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the profile payment data and, when it is not null, resets the settings-payments
        /// view model, hands it the wrapped data and pushes its page. A null answer does nothing,
        /// and exceptions go to crash tracking. It shares IsBusy with the select action.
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
                    SettingsPaymentsViewModel vm = SimpleIoc.Default.GetInstance<SettingsPaymentsViewModel>();
                    vm.PaymentData = model;

                    await _navigationService.PushAsync("SettingsPaymentPage");
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion Private Methods
    }
}
