/*
 * Asks the profile service to send a password reset for the entered email, after checking the
 * address locally. The email is validated on every change and again before sending, with the
 * outcome written to EmailValidationMessage. While a request runs, IsBusy disables the reset
 * command through its can-execute check. Success shows a confirmation and goes back a page; a
 * false answer or an exception sets ErrorMessage.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talsalia.Helpers;
using Talsalia.Service.Interface;
using Talsalia.Service;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using GalaSoft.MvvmLight.Views;
using Talsalia.Resource;
using INavigationService = Talsalia.Service.Interface.INavigationService;

namespace Talsalia.ViewModel
{
    public class ResetPasswordViewModel : ViewModelBase, INavigable
    {
        #region Fields

        private readonly INavigationService _navigationService;
        private readonly IProfileService _profileService;
        private readonly IDialogService _dialogService;
        private bool _isBusy;
        private string _email;
        private string _emailValidationMessage;
        private string _errorMessage;

        #endregion Fields

        #region Commands

        /// <summary>
        /// ResetPasswordCommand
        /// </summary>
        public ICommand ResetPasswordCommand { get; private set; }

        #endregion Commands

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ResetPasswordViewModel class.
        /// </summary>
        public ResetPasswordViewModel(
            INavigationService navigationService,
            IProfileService profileService,
            IDialogService dialogService)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _dialogService = dialogService;

            // Can execute only while no request runs. The IsBusy setter raises CanExecuteChanged
            // so bound buttons query this again.
            ResetPasswordCommand = new RelayCommand(ResetPasswordAction, () => !IsBusy);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Email of the user (login identification)
        /// </summary>
        public string Email
        {
            get { return _email; }
            set
            {
                // Validation runs only when the value actually changes, so the message updates as
                // the user types.
                if (Set(() => Email, ref _email, value))
                {
                    ValidateEmail();
                }
            }
        }
        /// <summary>
        /// Email validation message
        /// </summary>
        public string EmailValidationMessage
        {
            get { return _emailValidationMessage; }
            set { Set(() => EmailValidationMessage, ref _emailValidationMessage, value); }
        }
        /// <summary>
        /// Error message, for example authentication error
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { Set(() => ErrorMessage, ref _errorMessage, value); }
        }
        /// <summary>
        /// Signals if a json request is executing, while true the reset password button is disabled
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if(Set(() => IsBusy, ref _isBusy, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(ResetPasswordCommand);
                }
            }
        }

        #endregion Properties

        #region Private Methods

        /// <summary>
        /// An invalid email sends nothing and leaves only the validation message. The busy check
        /// still returns early if the action runs again while a request is pending.
        /// </summary>
        private async void ResetPasswordAction()
        {
            Analytics.TrackEvent(AppCenterMessages.ResetPasswordReset);

            if (IsBusy) return;

            try
            {
                IsBusy = true;

                if (ValidateEmail())
                {
                    var result = await _profileService.RequestPasswordResetAsync(this.Email);

                    // The service answers true or false. False shows the generic reset error, the
                    // same text used for an exception.
                    if (result)
                    {
                        await _dialogService.ShowMessage(
                            TalsaliaResources.PasswordResetSuccessMessage, 
                            TalsaliaResources.InformationText);
                        // The confirmation dialog is awaited before navigating back.
                        await _navigationService.PopAsync();
                    }
                    else
                    {
                        ErrorMessage = TalsaliaResources.PasswordResetErrorText;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorMessage = TalsaliaResources.PasswordResetErrorText;
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true only for a non-blank email that ValidatorHelper accepts, and clears the
        /// message in that case. Blank input, including whitespace only, gets the required text; a
        /// malformed address gets the invalid-email text.
        /// </summary>
        private bool ValidateEmail()
        {
            bool isValid = false;

            if (String.IsNullOrWhiteSpace(Email))
            {
                EmailValidationMessage = TalsaliaResources.ValidationMessageRequired;
            }
            else
            {
                if (!ValidatorHelper.IsValidEmail(Email))
                {
                    EmailValidationMessage = TalsaliaResources.ValidationMessageEmailIsInvalid;
                }
                else
                {
                    EmailValidationMessage = string.Empty;
                    isValid = true;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Adds nothing beyond the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }

        #endregion Private Methods

        #region INavigable Implementations

        /// <summary>
        /// Both INavigable hooks have empty bodies, so activation and deactivation change no state.
        /// </summary>
        public void Activate()
        {

        }

        public void Deactivate()
        {

        }

        #endregion
    }
}
