/*
 * Backs a payment settings screen that edits a ProfilePaymentModel and tracks whether it has
 * unsaved changes: any PropertyChanged raised by the model sets IsDirty, and each command's
 * CanExecute depends on IsBusy (Save also needs IsDirty). Save validates the model, sends it
 * through IProfileService, then pops the page on success or fills ErrorMessage from the server
 * errors. Adding a card opens a modal page and subscribes to a MessagingCenter message; when that
 * message arrives, payment data is fetched again and the newest card is added and selected.
 * Deleting a card and paying out debt both ask for confirmation first, and Cleanup drops the
 * message subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Talsalia.Service.Model;

using Xamarin.Forms;

using IDialogService = GalaSoft.MvvmLight.Views.IDialogService;
using TalsaliaResources = Talsalia.Resource.TalsaliaResources;

namespace Talsalia.ViewModel
{
    public class SettingsPaymentsViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;
        private readonly IProfileService _profileService;
        private readonly IDialogService _dialogService;

        private bool _isBusy;
        private bool _isDirty;
        private ProfilePaymentModel _paymentData;
        private string _errorMessage;
        /// <summary>
        /// Guards against a second pay-out confirmation dialog, because IsBusy stays false while
        /// that dialog is open.
        /// </summary>
        private bool _isPayOutDebtConfirming;

        /// <summary>
        /// Gets the SaveCommand.
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Gets the AddNewCreditCardCommand.
        /// </summary>
        public ICommand AddNewCreditCardCommand { get; private set; }

        /// <summary>
        /// Gets the DeleteCreditCardCommand.
        /// </summary>
        public ICommand DeleteCreditCardCommand { get; private set; }

        /// <summary>
        /// Gets the PayOutDebtCommand.
        /// </summary>
        public ICommand PayOutDebtCommand { get; private set; }

        public SettingsPaymentsViewModel(
            INavigationService navigationService,
            IProfileService profileService,
            IDialogService dialogService)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _dialogService = dialogService;

            // Save is enabled only when no action is running and the model has changed since the
            // last load or successful save.
            SaveCommand = new RelayCommand(SaveAction, () => !IsBusy && IsDirty);
            AddNewCreditCardCommand = new RelayCommand(AddNewCreditCardAction, () => !IsBusy);
            DeleteCreditCardCommand = new RelayCommand(DeleteCreditCardAction, () => !IsBusy);
            PayOutDebtCommand = new RelayCommand(PayOutDebtAction, () => !IsBusy);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value actually changed, so CanExecute is
                // re-evaluated for all four commands just on real transitions.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(SaveCommand);
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(AddNewCreditCardCommand);
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(DeleteCreditCardCommand);
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(PayOutDebtCommand);
                }
            }
        }

        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (Set(() => IsDirty, ref _isDirty, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(SaveCommand);
                }
            }
        }

        public ProfilePaymentModel PaymentData
        {
            get => _paymentData;
            // The handler is detached from the old model before replacement, so a discarded model
            // can no longer mark this screen dirty. Assigning a new model does not itself reset
            // IsDirty.
            set
            {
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
            get => _errorMessage;
            set => Set(() => ErrorMessage, ref _errorMessage, value);
        }

        /// <summary>
        /// Any property name counts, so even a change that restores an earlier value leaves the
        /// screen dirty.
        /// </summary>
        private void PaymentData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        private async void DeleteCreditCardAction()
        {
            // The event is tracked before the busy check, so taps ignored while busy are still
            // counted. The check is repeated here because the method can run even when CanExecute
            // would be false.
            Analytics.TrackEvent(AppCenterMessages.SettingsPaymentCardDelete);
            if (IsBusy) return;

            if (PaymentData.CurrentBankCard != null)
            {
                // The card is captured before the await so the card named in the dialog is the one
                // removed, even if the selection changes while the dialog is open.
                BankCard bankCardToDelete = PaymentData.CurrentBankCard;
                bool confirmed = await _dialogService.ShowMessage(
                    string.Format(TalsaliaResources.DeleteBankCardConfirmationText, bankCardToDelete.CardNumberMask, bankCardToDelete.ExpirationDateString),
                    TalsaliaResources.ConfirmationText,
                    "OK",
                    TalsaliaResources.CancelButtonText.ToUpperInvariant(),
                    (c) => { });
                if (confirmed)
                {
                    PaymentData.CurrentBankCard = null;
                    // Single requires exactly one card with that id in the list. The deletion only
                    // edits the in-memory model; no service call is made here.
                    PaymentData.BankCardList.Remove(PaymentData.BankCardList.Single(b => b.BankCardInfoId == bankCardToDelete.BankCardInfoId));
                }
            }
        }

        private async void AddNewCreditCardAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsPaymentCardAdd);
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                // The add-card view model is reset so the page opens without earlier input.
                // HasBankcard is set only when a card is already selected.
                ViewModelLocator.ResetViewModel<AddCreditCardViewModel>();
                if (PaymentData.CurrentBankCard != null)
                {
                    AddCreditCardViewModel vm = SimpleIoc.Default.GetInstance<AddCreditCardViewModel>();
                    vm.HasBankcard = true;
                }

                await _navigationService.PushModalAndWrapAsync("AddCreditCardPage");

                // Busy is cleared once the modal has been pushed, not when it closes, so this
                // screen stays usable underneath.
                IsBusy = false;

                // Unsubscribing first keeps a single handler when the user adds cards repeatedly;
                // otherwise each completion would add the new card once per earlier subscription.
                MessagingCenter.Unsubscribe<BankCardRegistrationMessage>(this, "BankCardRegistrationComplete");
                MessagingCenter.Subscribe<BankCardRegistrationMessage>(this, "BankCardRegistrationComplete", async (BankCardRegistrationMessage m) => {
                    try
                    {
                        IsBusy = true;
                        ProfilePaymentDto updatedPaymentData = await _profileService.GetProfilePaymentAsync(Settings.SessionTicket);
                        if (updatedPaymentData != null)
                        {
                            // select last added bankcard
                            long lastAddedBankCardId = updatedPaymentData.BankCards.Max(b => b.BankCardInfoId);
                            BankCardDto lastAddedBankCard = updatedPaymentData.BankCards.Single(b => b.BankCardInfoId == lastAddedBankCardId);
                            BankCard bankCardModel = new BankCard(lastAddedBankCard);
                            PaymentData.BankCardList.Add(bankCardModel);
                            PaymentData.CurrentBankCard = bankCardModel;
                            // Setting OriginalCurrentBankCard as well lets PayOutDebtAction use
                            // the new card immediately, without a save.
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
                // Only failures before the subscription is made land here; errors inside the
                // message handler are caught by its own try block.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void SaveAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsPaymentSave);
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                // When validation fails, nothing is sent and ErrorMessage is left unchanged.
                if (PaymentData.ValidatePaymentData())
                {
                    ProfilePaymentSaveResponseDto response = await _profileService.SaveProfilePaymentAsync(Settings.SessionTicket, PaymentData.ToDto());
                    if (response.Success)
                    {
                        // IsDirty is cleared before popping so Save is disabled if the page is
                        // shown again.
                        IsDirty = false;
                        await _navigationService.PopAsync();
                    }
                    else
                    {
                        ErrorMessage = ServerErrorMessages.GetLocalizedMessage(response.Errors);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a network failure, is shown as the generic server error
                // rather than its own text.
                ErrorMessage = Talsalia.Resource.ServerErrorMessages.UnknownServerErrorMessage;
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void PayOutDebtAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsPaymentPayOutDebt);
            if (IsBusy || _isPayOutDebtConfirming) return;

            // The check uses OriginalCurrentBankCard rather than the current selection, so an
            // unsaved choice does not change which card the dialog names. An id of -1 is handled
            // the same as no card.
            if(PaymentData.OriginalCurrentBankCard == null || PaymentData.OriginalCurrentBankCard.BankCardInfoId == -1)
            {
                // Show error
                await _dialogService.ShowError(
                    $"{ServerErrorMessages.GetLocalizedMessage("error_no_bankcard")} {TalsaliaResources.PleaseAddABankCardText}",
                    TalsaliaResources.ErrorText,
                    "OK",
                    () => { });
                return;
            }

            // The flag is cleared in finally so a failing dialog cannot block later pay-out
            // attempts.
            _isPayOutDebtConfirming = true;
            bool confirmed;
            try
            {
                confirmed = await _dialogService.ShowMessage(
                    string.Format(TalsaliaResources.ConfirmPayOutDebtText, PaymentData.UnpaidDebts, PaymentData.OriginalCurrentBankCard.CardNumberMask, PaymentData.OriginalCurrentBankCard.ExpirationDateString),
                    TalsaliaResources.ConfirmationText,
                    "OK", 
                    TalsaliaResources.CancelButtonText.ToUpperInvariant(), 
                    (c) => {});
            }
            finally
            {
                _isPayOutDebtConfirming = false;
            }
            if (confirmed)
            {
                // The screen becomes busy only after the user confirms. PayDebtAsync receives just
                // the session ticket, not the card.
                IsBusy = true;

                try
                {
                    DeptPaymentResultDto result = await _profileService.PayDebtAsync(Settings.SessionTicket);
                    if (result.IsSuccessful)
                    {
                        await _dialogService.ShowMessage(TalsaliaResources.PaymentDebtSettleStartedMessageText, TalsaliaResources.InformationText);
                    }
                    else
                    {
                        await _dialogService.ShowError(
                            ServerErrorMessages.GetLocalizedMessage(result.ErrorCode),
                            TalsaliaResources.ErrorText,
                            "OK", 
                            () => { });
                    }


                }

                catch (Exception ex)
                {
                    // Exceptions fill ErrorMessage instead of showing a dialog like the
                    // unsuccessful-result branch does.
                    ErrorMessage = Talsalia.Resource.ServerErrorMessages.UnknownServerErrorMessage;
                    Crashes.TrackError(ex);
                }
                finally
                {
                    IsBusy = false;
                }
                
            }
        }

        /// <summary>
        /// Removes the subscription made in AddNewCreditCardAction so the message is no longer
        /// delivered to this instance.
        /// </summary>
        public override void Cleanup()
        {
            MessagingCenter.Unsubscribe<BankCardRegistrationMessage>(this, "BankCardRegistrationComplete");
            base.Cleanup();
        }

        /// <summary>
        /// The INavigable hooks do nothing for this screen.
        /// </summary>
        public void Activate() { }

        public void Deactivate() { }
    }
}
