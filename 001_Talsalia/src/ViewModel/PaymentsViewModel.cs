/*
 * Backs the payment settings screen. It edits a ProfilePaymentModel holding the bank card list,
 * the selected card and the unpaid debts. It saves that model, deletes cards locally, adds cards
 * through a modal registration page and pays out debts. Any property change raised by the payment
 * model marks the view model dirty, and Save is enabled only while it is dirty and not busy.
 * Adding a card subscribes to a "BankCardRegistrationComplete" message; when that message arrives,
 * the payment profile is fetched again and the card with the highest id is added and selected.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmHelpers.Commands;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Xamarin.Forms;
using IDialogService = GalaSoft.MvvmLight.Views.IDialogService;


namespace Talsalia.ViewModel
{
    public class PaymentsViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;
        private readonly IProfileService _profileService;
        private readonly IDialogService _dialogService;

        private bool _isBusy;
        /// <summary>
        /// Set by any PaymentData property change and cleared only after a successful save.
        /// </summary>
        private bool _isDirty;
        private ProfilePaymentModel _paymentData;
        private string _errorMessage;

        public ICommand SaveCommand { get; private set; }
        public ICommand AddNewCreditCardCommand { get; private set; }
        public ICommand DeleteCreditCardCommand { get; private set; }
        public ICommand PayOutDebtCommand { get; private set; }

        public PaymentsViewModel(
            INavigationService navigationService,
             IProfileService profileService,
             IDialogService dialogService)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _dialogService = dialogService;

            // Save also depends on IsDirty, so the IsDirty setter refreshes it in addition to the
            // IsBusy setter.
            SaveCommand = new AsyncCommand(SaveAction, canExecute: (o) => !IsBusy && IsDirty);
            AddNewCreditCardCommand = new AsyncCommand(AddNewCreditCardAction, canExecute: (o) => !IsBusy);
            DeleteCreditCardCommand = new AsyncCommand(DeleteCreditCardAction, canExecute: (o) => !IsBusy);
            PayOutDebtCommand = new AsyncCommand(PayOutDebtAction, canExecute: (o) => !IsBusy);
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    SaveCommand.RaiseCanExecuteChangedOnCommand();
                    AddNewCreditCardCommand.RaiseCanExecuteChangedOnCommand();
                    DeleteCreditCardCommand.RaiseCanExecuteChangedOnCommand();
                    PayOutDebtCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (Set(() => IsDirty, ref _isDirty, value))
                {
                    SaveCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public ProfilePaymentModel PaymentData
        {
            get
            {
                return _paymentData;
            }
            set
            {
                // The handler is detached from the old model before Set replaces the field,
                // because after Set _paymentData already refers to the new value. Without this,
                // the old model could keep marking this view model dirty. Assigning a new model
                // does not itself reset IsDirty.
                if (_paymentData != null)
                {
                    _paymentData.PropertyChanged -= PaymentData_PropertyChanged;
                }

                Set(() => PaymentData, ref _paymentData, value);

                if (_paymentData != null)
                {
                    _paymentData.PropertyChanged += PaymentData_PropertyChanged;
                }
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { Set(() => ErrorMessage, ref _errorMessage, value); }
        }

        /// <summary>
        /// The property name is not inspected, so a change to any property of the model enables
        /// Save.
        /// </summary>
        private void PaymentData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        private async Task DeleteCreditCardAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsPaymentCardDelete);
            if (IsBusy)
            {
                return;
            }

            // Deleting only edits the local model: there is no service call here and IsBusy is not
            // set. It needs a selected card.
            if (PaymentData.CurrentBankCard != null)
            {
                // The card is kept in a local so it can still be named and matched after
                // CurrentBankCard is cleared.
                Service.Model.BankCard bankCardToDelete = PaymentData.CurrentBankCard;
                bool confirmed = await _dialogService.ShowMessage(
                    string.Format(TalsaliaResources.DeleteBankCardConfirmationText,
                                  bankCardToDelete.CardNumberMask,
                                  bankCardToDelete.ExpirationDateString),
                    TalsaliaResources.ConfirmationText,
                    "OK",
                    TalsaliaResources.CancelButtonText.ToUpperInvariant(),
                    (c) => { });

                if (confirmed)
                {
                    // The selection is cleared before the removal, then the first remaining card
                    // is selected, or null if the list is now empty. Single throws if no card, or
                    // more than one card, has the id.
                    PaymentData.CurrentBankCard = null;
                    PaymentData.BankCardList.Remove(PaymentData.BankCardList.Single(b => b.BankCardInfoId == bankCardToDelete.BankCardInfoId));
                    PaymentData.CurrentBankCard = PaymentData.BankCardList.FirstOrDefault();
                }
            }
        }

        private async Task AddNewCreditCardAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsPaymentCardAdd);
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // The add-card view model is reset before each visit; HasBankcard is set only when
                // a card is already selected.
                ViewModelLocator.ResetViewModel<AddCreditCardViewModel>();

                if (PaymentData.CurrentBankCard != null)
                {
                    AddCreditCardViewModel vm = SimpleIoc.Default.GetInstance<AddCreditCardViewModel>();
                    vm.HasBankcard = true;
                }

                await _navigationService.PushModalAndWrapAsync("AddCreditCardPage");

                // Busy is cleared once the push call returns, before the subscription below;
                // finally clears it again.
                IsBusy = false;

                // Unsubscribing first keeps exactly one handler registered even if the add command
                // runs several times, since MessagingCenter invokes every registration.
                MessagingCenter.Unsubscribe<BankCardRegistrationMessage>(this, "BankCardRegistrationComplete");
                // The handler stays registered after it runs, until the next add or Cleanup. It
                // refetches the whole payment profile and treats the card with the largest
                // BankCardInfoId as the new one; for example, ids 3, 7 and 12 give 12. Max throws
                // on an empty card list, and that exception is caught below.
                MessagingCenter.Subscribe<BankCardRegistrationMessage>(
                    this,
                    "BankCardRegistrationComplete",
                    async (m) =>
                    {
                        try
                        {
                            IsBusy = true;

                            ProfilePaymentDto updatedPaymentData = await _profileService.GetProfilePaymentAsync(Settings.SessionTicket);
                            if (updatedPaymentData != null)
                            {
                                long lastAddedBankCardId = updatedPaymentData.BankCards.Max(b => b.BankCardInfoId);
                                BankCardDto lastAddedBankCard = updatedPaymentData.BankCards.Single(b => b.BankCardInfoId == lastAddedBankCardId);

                                Service.Model.BankCard bankCardModel = new Service.Model.BankCard(lastAddedBankCard);
                                PaymentData.BankCardList.Add(bankCardModel);
                                PaymentData.CurrentBankCard = bankCardModel;
                                // The new card becomes both the selection and the original card,
                                // so PayOutDebt can use it without a save.
                                PaymentData.OriginalCurrentBankCard = bankCardModel;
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
                    });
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

        private async Task SaveAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsPaymentSave);
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // When validation fails, nothing is sent and no ErrorMessage is set here.
                if (PaymentData.ValidatePaymentData())
                {
                    ProfilePaymentSaveResponseDto response = await _profileService.SaveProfilePaymentAsync(Settings.SessionTicket, PaymentData.ToDto());
                    if (response.Success)
                    {
                        // IsDirty is cleared before popping, so Save is disabled as the page
                        // leaves.
                        IsDirty = false;

                        await _navigationService.PopAsync();
                    }
                    else
                    {
                        // A failed save keeps the page open and shows the localized server errors.
                        ErrorMessage = Helpers.ServerErrorMessages.GetLocalizedMessage(response.Errors);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = Resource.ServerErrorMessages.UnknownServerErrorMessage;
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task PayOutDebtAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsPaymentPayOutDebt);
            if (IsBusy)
            {
                return;
            }

            // The debt is paid from the original current card, not from the selection being
            // edited. A missing original card, or one whose id is -1, gets an error dialog instead
            // of the confirmation.
            if (PaymentData.OriginalCurrentBankCard == null || PaymentData.OriginalCurrentBankCard.BankCardInfoId == -1)
            {
                await _dialogService.ShowError(
                    $"{Helpers.ServerErrorMessages.GetLocalizedMessage("error_no_bankcard")} {TalsaliaResources.PleaseAddABankCardText}", 
                    TalsaliaResources.ErrorText, 
                    "OK", 
                    () => { });
            }
            else
            {
                // The confirmation names the debt amount and the original card's mask and expiry.
                // IsBusy is set only after the user confirms, so these dialogs run while the
                // commands stay enabled.
                bool confirmed = await _dialogService.ShowMessage(
                    string.Format(TalsaliaResources.ConfirmPayOutDebtText,
                                  PaymentData.UnpaidDebts, 
                                  PaymentData.OriginalCurrentBankCard.CardNumberMask,
                                  PaymentData.OriginalCurrentBankCard.ExpirationDateString),
                    TalsaliaResources.ConfirmationText,
                    "OK",
                    TalsaliaResources.CancelButtonText.ToUpperInvariant(),
                    (c) => { });

                if (confirmed)
                {
                    IsBusy = true;

                    try
                    {
                        DeptPaymentResultDto result = await _profileService.PayDebtAsync(Settings.SessionTicket);

                        if (result.IsSuccessful)
                        {
                            // A success shows the settle-started message; the payment data is not
                            // reloaded here.
                            await _dialogService.ShowMessage(TalsaliaResources.PaymentDebtSettleStartedMessageText, TalsaliaResources.InformationText);
                        }
                        else
                        {
                            await _dialogService.ShowError(Helpers.ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), TalsaliaResources.ErrorText, "OK", () => { });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions set ErrorMessage rather than showing a dialog, unlike a
                        // failure reported by the server.
                        ErrorMessage = Resource.ServerErrorMessages.UnknownServerErrorMessage;
                        Crashes.TrackError(ex);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the registration subscription so its handler no longer fires after cleanup, then
        /// runs the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            MessagingCenter.Unsubscribe<BankCardRegistrationMessage>(this, "BankCardRegistrationComplete");
            base.Cleanup();
        }

        /// <summary>
        /// The INavigable members are empty; nothing happens on activation or deactivation.
        /// </summary>
        public void Activate()
        {
        }

        public void Deactivate()
        {
        }
    }
}
