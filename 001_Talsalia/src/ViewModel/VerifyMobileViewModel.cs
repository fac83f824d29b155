/*
 * Drives a phone-verification screen. Four single-character fields make up a code, which is sent
 * to the profile service with the session ticket. If the code is accepted, the
 * SettingsPersonalViewModel instance from SimpleIoc.Default is marked as phone-validated and the
 * modal page is popped; unless SkipBankcardRegistration is set, a CompleteRegistration message is
 * then sent through MessagingCenter. The same screen lets the user request a fresh code, edit and
 * save a different number, or skip verification after a confirmation dialog. IsBusy is raised
 * around each server call and gates every command, while IsFormValid also gates the validate
 * command.
 */
using System;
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
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Xamarin.Forms;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    /// <summary>
    /// Does nothing until a view binds to it. PhoneNumber and SkipBankcardRegistration have public
    /// setters and are meant to be filled in by the caller before the page is shown.
    /// </summary>
    public class VerifyMobileViewModel : ViewModelBase
    {
        #region Commands

        public ICommand RequestNewValidationCodeCommand { get; private set; }
        public ICommand ChangeMobileNumberCommand { get; private set; }
        public ICommand ValidateCodeCommand { get; private set; }
        public ICommand CancelVerificationCommand { get; private set; }
        public ICommand SaveNewPhoneNumberCommand { get; private set; }
        public ICommand CancelNewPhoneNumberCommand { get; private set; }

        #endregion

        #region Construction

        private readonly INavigationService _navigationService;
        private readonly IProfileService _profileService;
        private readonly IDialogService _dialogService;

        public VerifyMobileViewModel(
            INavigationService navigationService,
            IProfileService profileService,
            IDialogService dialogService)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _dialogService = dialogService;

            // The commands must be created here, before IsBusy or IsFormValid can change, because
            // both setters tell these command instances to re-query their can-execute predicates.
            RequestNewValidationCodeCommand = new RelayCommand(RequestNewValidationCodeAction, () => !IsBusy);
            ChangeMobileNumberCommand = new RelayCommand(ChangeMobileNumberAction, () => !IsBusy);
            // Validation needs all four digits and no call in flight; the other five commands only
            // need the view model to be idle.
            ValidateCodeCommand = new RelayCommand(ValidateCodeAction, () => IsFormValid && !IsBusy);
            CancelVerificationCommand = new RelayCommand(CancelVerificationAction, () => !IsBusy);
            SaveNewPhoneNumberCommand = new RelayCommand(SaveNewPhoneNumberAction, () => !IsBusy);
            CancelNewPhoneNumberCommand = new RelayCommand(CancelNewPhoneNumberAction, () => !IsBusy);
        }

        #endregion

        #region Properties

        private string _char01 = string.Empty;
        public string Char01
        {
            get => _char01;
            set
            {
                // Set returns true only when the value actually changes, so the form is
                // revalidated just on real edits. The same pattern is used for the other three
                // digit properties.
                if (Set(() => Char01, ref _char01, value))
                {
                    ValidateForm();
                }
            }
        }

        private string _char02 = string.Empty;
        public string Char02
        {
            get => _char02;
            set
            {
                if (Set(() => Char02, ref _char02, value))
                {
                    ValidateForm();
                }
            }
        }

        private string _char03 = string.Empty;
        public string Char03
        {
            get => _char03;
            set
            {
                if (Set(() => Char03, ref _char03, value))
                {
                    ValidateForm();
                }
            }
        }

        private string _char04 = string.Empty;
        public string Char04
        {
            get => _char04;
            set
            {
                if (Set(() => Char04, ref _char04, value))
                {
                    ValidateForm();
                }
            }
        }

        /// <summary>
        /// Holds the number being verified. It is replaced by NewPhoneNumber only after the server
        /// accepts a change.
        /// </summary>
        private string _phoneNumber;
        public string PhoneNumber
        {
            get => _phoneNumber;
            set => Set(() => PhoneNumber, ref _phoneNumber, value);
        }

        private string _newPhoneNumber;
        public string NewPhoneNumber
        {
            get => _newPhoneNumber;
            set
            {
                if (Set(() => NewPhoneNumber, ref _newPhoneNumber, value))
                {
                    // Refreshes the inline validation message on every edit. The boolean result is
                    // ignored here and only matters in SaveNewPhoneNumberAction.
                    ValidateNewPhoneNumber();
                }
            }
        }

        private bool _isNewPhoneNumberInputEnabled;
        public bool IsNewPhoneNumberInputEnabled
        {
            get => _isNewPhoneNumberInputEnabled;
            set => Set(() => IsNewPhoneNumberInputEnabled, ref _isNewPhoneNumberInputEnabled, value);
        }

        private string _newPhoneNumberValidationMessage;
        public string NewPhoneNumberValidationMessage
        {
            get => _newPhoneNumberValidationMessage;
            set => Set(() => NewPhoneNumberValidationMessage, ref _newPhoneNumberValidationMessage, value);
        }

        private bool _isFormValid;
        public bool IsFormValid
        {
            get => _isFormValid;
            private set
            {
                // Only ValidateCodeCommand depends on this flag, so only that command is
                // refreshed, and only when the value flips.
                if (Set(() => IsFormValid, ref _isFormValid, value))
                {
                    (ValidateCodeCommand as RelayCommand)?.RaiseCanExecuteChanged();
                }
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    // Every command's predicate includes !IsBusy, so all six are refreshed
                    // whenever the busy state flips.
                    RequestNewValidationCodeCommand.RaiseCanExecuteChangedOnCommand();
                    ValidateCodeCommand.RaiseCanExecuteChangedOnCommand();
                    ChangeMobileNumberCommand.RaiseCanExecuteChangedOnCommand();
                    CancelVerificationCommand.RaiseCanExecuteChangedOnCommand();
                    SaveNewPhoneNumberCommand.RaiseCanExecuteChangedOnCommand();
                    CancelNewPhoneNumberCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        /// <summary>
        /// When true, neither the validate path nor the skip path sends CompleteRegistrationMessage
        /// after closing the modal.
        /// </summary>
        private bool _skipBankcardRegistration = false;
        public bool SkipBankcardRegistration
        {
            get => _skipBankcardRegistration;
            set => Set(() => SkipBankcardRegistration, ref _skipBankcardRegistration, value);
        }

        #endregion

        #region Operations

        private void ValidateForm()
        {
            bool isFormValid = false;

            // All four fields must hold exactly one digit. For example "1","2","3","4" passes,
            // while "12", " ", "" or "a" in any field leaves the form invalid.
            if (IsValidDigit(Char01) && IsValidDigit(Char02) && IsValidDigit(Char03) && IsValidDigit(Char04))
            {
                isFormValid = true;
            }

            IsFormValid = isFormValid;
        }

        private bool IsValidDigit(string value)
        {
            // The null/whitespace check comes first so that Length is never read on null.
            // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0-9.
            return !string.IsNullOrWhiteSpace(value) && value.Length == 1 && char.IsDigit(value, 0);
        }

        private bool ValidateNewPhoneNumber()
        {
            bool isValid = false;

            // The checks run in order, so an empty entry shows the required message rather than
            // the invalid-format one. The message is cleared only when the number passes both
            // checks.
            if (string.IsNullOrWhiteSpace(NewPhoneNumber))
            {
                NewPhoneNumberValidationMessage = TalsaliaResources.ValidationMessageRequired;
            }
            else if (!Helpers.ValidatorHelper.IsValidPhoneNumber(NewPhoneNumber))
            {
                NewPhoneNumberValidationMessage = TalsaliaResources.ValidationMessagePhoneNumberInvalid;
            }
            else
            {
                NewPhoneNumberValidationMessage = string.Empty;
                isValid = true;
            }

            return isValid;
        }

        private void ChangeMobileNumberAction()
        {
            // The editor starts prefilled with the current number, and any stale error message is
            // cleared.
            NewPhoneNumber = PhoneNumber;
            IsNewPhoneNumberInputEnabled = true;
            NewPhoneNumberValidationMessage = string.Empty;
        }

        private void CancelNewPhoneNumberAction()
        {
            // Discards the edit by hiding the input. NewPhoneNumber keeps its value until the next
            // ChangeMobileNumberAction overwrites it.
            IsNewPhoneNumberInputEnabled = false;
            NewPhoneNumberValidationMessage = string.Empty;
        }

        /// <summary>
        /// Because the method is async void, exceptions cannot reach the caller. They are reported
        /// to crash tracking in the catch block, and the finally block re-enables the commands.
        /// </summary>
        private async void RequestNewValidationCodeAction()
        {
            try
            {
                IsBusy = true;

                bool isLoggedIn = await App.IsLoggedInAsync();

                // If auto-login also fails, the method ends with no message and only the busy flag
                // is reset.
                if (!isLoggedIn)
                    isLoggedIn = await App.AutoLoginAsync();

                if (isLoggedIn)
                {
                    var requestSuccess = await _profileService.RequestNewPhoneVerificationCodeAsync(Settings.SessionTicket);

                    if (requestSuccess)
                    {
                        // Clearing the fields runs ValidateForm through the setters, which
                        // disables validation until a new code is typed.
                        Char01 = string.Empty;
                        Char02 = string.Empty;
                        Char03 = string.Empty;
                        Char04 = string.Empty;

                        await _dialogService.ShowMessage(TalsaliaResources.ValidationTextMessageSuccessfullySent, TalsaliaResources.InformationText);
                    }
                    else
                    {
                        await _dialogService.ShowMessage(TalsaliaResources.ValidationTextMessageFailedToSend, TalsaliaResources.ErrorText);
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

        private async void ValidateCodeAction()
        {
            // The event is recorded before the busy flag is set, so it is logged even if the
            // server call later throws.
            Analytics.TrackEvent("VerifyMobile.Next");

            // Joins the fields in order, for example "4","0","7","1" becomes "4071". The action
            // itself does not re-check IsFormValid.
            var validationCode = Char01 + Char02 + Char03 + Char04;

            try
            {
                IsBusy = true;

                var isValidationSuccessful = await _profileService.ValidatePhoneNumberAsync(Settings.SessionTicket, validationCode);

                if (isValidationSuccessful)
                {
                    // Update profile
                    var profileViewModel = SimpleIoc.Default.GetInstance<SettingsPersonalViewModel>();

                    // Both the instance and its ProfileData may be null, so the validated flag is
                    // set only when profile data is already loaded.
                    if (profileViewModel != null && profileViewModel.ProfileData != null)
                    {
                        profileViewModel.ProfileData.IsPhoneValidated = true;
                    }

                    // The modal is popped before the registration message is sent, so any handler
                    // of that message runs after this page has closed.
                    await _navigationService.PopModalAsync();

                    if (!SkipBankcardRegistration)
                    {
                        var m = new CompleteRegistrationMessage()
                        {
                            SkipPhoneNumberCheck = true,
                            SkipBankCardRegistration = SkipBankcardRegistration
                        };

                        MessagingCenter.Send(m, "CompleteRegistration");
                    }
                }
                else
                {
                    await _dialogService.ShowMessage(TalsaliaResources.InvalidPhoneVerificationCode, TalsaliaResources.ErrorText);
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
        /// There is no busy flag or try/catch here. The dialog's callback receives true when the
        /// skip button is chosen and false on cancel.
        /// </summary>
        private async void CancelVerificationAction()
        {
            Analytics.TrackEvent("VerifyMobile.Skip");

            await _dialogService.ShowMessage(
                TalsaliaResources.ConfirmSkipPhoneValidationText,
                TalsaliaResources.ConfirmationText,
                TalsaliaResources.SkipButtonText,
                TalsaliaResources.CancelButtonText,
                async skipVerfification =>
                {
                    if (skipVerfification)
                    {
                        // Skipping closes the modal and continues registration the same way a
                        // successful validation does, but leaves the profile's validated flag
                        // untouched.
                        await _navigationService.PopModalAsync();

                        if (!SkipBankcardRegistration)
                        {
                            var m = new CompleteRegistrationMessage()
                            {
                                SkipPhoneNumberCheck = true,
                                SkipBankCardRegistration = SkipBankcardRegistration
                            };

                            MessagingCenter.Send(m, "CompleteRegistration");
                        }
                    }
                }
            );
        }

        private async void SaveNewPhoneNumberAction()
        {
            try
            {
                IsBusy = true;

                // Validation runs again on save, so an invalid number shows its message and no
                // server call is made.
                if (ValidateNewPhoneNumber())
                {
                    PhoneNumberChangeResultDto result = await _profileService.UpdatePhoneNumberAsync(Settings.SessionTicket, NewPhoneNumber);

                    if (result.IsSuccessful)
                    {
                        PhoneNumber = NewPhoneNumber;
                        // On success the editor closes even when the server reports that nothing
                        // changed.
                        IsNewPhoneNumberInputEnabled = false;

                        // Only a real change clears the entered digits, updates the settings
                        // profile and shows the "code sent" message.
                        if (result.HasChanged)
                        {
                            // Busy is cleared before the dialog is awaited, so the commands are
                            // usable while it is open. The finally block's second reset is then a
                            // no-op, because Set sees no change.
                            IsBusy = false;

                            Char01 = string.Empty;
                            Char02 = string.Empty;
                            Char03 = string.Empty;
                            Char04 = string.Empty;

                            SettingsPersonalViewModel vm = SimpleIoc.Default.GetInstance<SettingsPersonalViewModel>();

                            if (vm.ProfileData != null)
                            {
                                vm.ProfileData.PhoneNumber = NewPhoneNumber;
                            }

                            await _dialogService.ShowMessage(TalsaliaResources.ValidationTextMessageSuccessfullySent, TalsaliaResources.InformationText);
                        }
                    }
                    else
                    {
                        // On failure the server error code is mapped to a localized message shown
                        // under the input. The editor stays open so the user can correct the
                        // number.
                        NewPhoneNumberValidationMessage = ServerErrorMessages.GetLocalizedMessage(result.ErrorCode);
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

        #endregion

        #region Cleanup

        /// <summary>
        /// Adds nothing beyond the base cleanup; the service references are left in place.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }

        #endregion
    }
}
