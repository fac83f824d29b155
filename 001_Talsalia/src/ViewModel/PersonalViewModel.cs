/*
 * Backs the personal settings screen: it holds the editable profile, tracks unsaved edits and runs
 * the save, phone verification, ID copy and account deletion commands. Subscribing to the
 * profile's PropertyChanged sets IsDirty, and IsDirty together with IsBusy decides whether
 * SaveCommand can run. The save, copy and delete actions share IsBusy as a guard, so a second tap
 * while one is running returns early, and each clears it in finally. Saving sends the profile with
 * the session ticket. It then either applies a new language and restarts at the main page or pops
 * back, and afterwards it may open phone verification.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using MvvmHelpers.Commands;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Resource;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Globalization;

namespace Talsalia.ViewModel
{
    public class PersonalViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IProfileService _profileService;
        private readonly ILocalize _localize;
        private readonly IToastService _toastService;
        private readonly GalaSoft.MvvmLight.Views.IDialogService _dialogService;

        private bool _isBusy;
        private bool _isDirty;
        private ProfilePersonalModel _profileData;
        private string _errorMessage;
        private int _firstNamePosition;
        private int _lastNamePosition;

        public ICommand SaveCommand { get; }
        public ICommand PhoneNumberVerificationCommand { get; }
        public ICommand CopyShortIdCommand { get; }
        public ICommand DeleteUserCommand { get; }

        public PersonalViewModel(INavigationService navigationService, IProfileService profileService, ILocalize localize, IToastService toastService, GalaSoft.MvvmLight.Views.IDialogService dialogService)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _localize = localize;
            _toastService = toastService;
            _dialogService = dialogService;

            // Save is enabled only when nothing is running and the profile has been edited; the
            // other commands need only the idle state.
            SaveCommand = new AsyncCommand(SaveAction, (o) => !IsBusy && IsDirty);
            PhoneNumberVerificationCommand = new AsyncCommand(PhoneNumberVerificationAction, (o) => !IsBusy);
            CopyShortIdCommand = new AsyncCommand(CopyShortIdAction, (o) => !IsBusy);
            DeleteUserCommand = new AsyncCommand(DeleteUserAction, (o) => !IsBusy);
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // Set returns true only when the value really changed, so command availability is
                // re-evaluated only on actual transitions.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    SaveCommand.RaiseCanExecuteChangedOnCommand();
                    PhoneNumberVerificationCommand.RaiseCanExecuteChangedOnCommand();
                    CopyShortIdCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                // Re-evaluating SaveCommand here enables the button after the first edit and
                // disables it again after a successful save.
                if (Set(() => IsDirty, ref _isDirty, value))
                {
                    SaveCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public ProfilePersonalModel ProfileData
        {
            get { return _profileData; }
            set 
            {
                // The handler moves from the old profile to the new one, so a replaced profile no
                // longer marks this view model dirty. Assigning a profile does not itself set
                // IsDirty; only later edits to its properties do.
                if (_profileData != null)
                {
                    _profileData.PropertyChanged -= ProfileData_PropertyChanged;
                }
                Set(() => ProfileData, ref _profileData, value);
                if (_profileData != null)
                {
                    _profileData.PropertyChanged += ProfileData_PropertyChanged;
                }
            }
        }
       
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { Set(() => ErrorMessage, ref _errorMessage, value); }
        }

        public int FirstNamePosition
        {
            get { return _firstNamePosition; }
            set { Set(() => FirstNamePosition, ref _firstNamePosition, value); }
        }

        public int LastNamePosition
        {
            get { return _lastNamePosition; }
            set { Set(() => LastNamePosition, ref _lastNamePosition, value); }
        }

        /// <summary>
        /// Any property change on the profile counts as an unsaved edit, whatever the property's
        /// name.
        /// </summary>
        void ProfileData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        private async Task CopyShortIdAction()
        {
            // The event is tracked before the busy check, so taps ignored while busy are still
            // counted.
            Analytics.TrackEvent("SettingsPersonal.TalsaliaIdCopy");
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // ProfileData must be set by now; if it is null, the exception is caught below and
                // only reported.
                await Clipboard.SetTextAsync(ProfileData.ShortId);
                _toastService.Show(TalsaliaResources.TalsaliaIdentifierCopiedToTheClipboardText);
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
            Analytics.TrackEvent("SettingsPersonal.Save");

            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // When local validation fails nothing is sent, and IsDirty stays true so the user
                // can correct the data and retry.
                if (ProfileData.ValidateProfilePersonalData())
                {
                    var response = await _profileService.SaveProfilePersonalAsync(Settings.SessionTicket, ProfileData.ToDto());
                    if (response.Success)
                    {
                        // IsDirty is cleared before navigating, so the Save button is disabled
                        // even if this page stays on the stack.
                        IsDirty = false;
                        // A changed language is applied to the culture and stored. The map view
                        // model is then dropped so it is rebuilt, and the app restarts at the main
                        // page with index 0 instead of popping this page.
                        if (Settings.UserLanguage != ProfileData.SelectedLanguage.Code)
                        {
                            CultureInfo customCulture = new CultureInfo(ProfileData.SelectedLanguage.Code);
                            _localize.SetCultureInfoLocale(customCulture);
                            Settings.UserLanguage = ProfileData.SelectedLanguage.Code;
                            ViewModelLocator.ResetViewModel<SearchOnMapViewModel>();
                            App.GoToMainPage(0);
                        }
                        else
                        {
                            await _navigationService.PopAsync();
                        }
                        // Verification opens after the navigation above, whichever branch ran, so
                        // it appears over the resulting page.
                        if (response.PhoneNumberChanged)
                        {
                            // Resetting first gives a fresh VerifyMobileViewModel, so no state
                            // from an earlier verification carries into this one before the number
                            // is handed over.
                            ViewModelLocator.ResetViewModel<VerifyMobileViewModel>();
                            var vm = SimpleIoc.Default.GetInstance<VerifyMobileViewModel>();
                            vm.PhoneNumber = ProfileData.PhoneNumber;
                            vm.SkipBankcardRegistration = true;
                            await _navigationService.PushModalAndWrapAsync("VerifyMobilePage");
                        }
                    }
                    else
                    {
                        // The phone error is shown next to the phone field and removed from the
                        // list, so the general message is built only from the remaining codes. For
                        // example, errors [error_invalid_phone_number, X] leave only X for
                        // ErrorMessage.
                        if (response.Errors.Contains("error_invalid_phone_number"))
                        {
                            ProfileData.PhoneNumberValidationMessage = Talsalia.Helpers.ServerErrorMessages.GetLocalizedMessage("error_invalid_phone_number");
                            response.Errors.Remove("error_invalid_phone_number");
                        }
                        ErrorMessage = Talsalia.Helpers.ServerErrorMessages.GetLocalizedMessage(response.Errors);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failing service call, falls back to the generic
                // server error text.
                ErrorMessage = Talsalia.Resource.ServerErrorMessages.UnknownServerErrorMessage;
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task PhoneNumberVerificationAction()
        {
            // This action does not check or set IsBusy itself; only the command's CanExecute keeps
            // it from starting while busy.
            try
            {
                ViewModelLocator.ResetViewModel<VerifyMobileViewModel>();
                var vm = SimpleIoc.Default.GetInstance<VerifyMobileViewModel>();
                vm.PhoneNumber = ProfileData.PhoneNumber;
                vm.SkipBankcardRegistration = true;
                await _navigationService.PushModalAndWrapAsync("VerifyMobilePage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async Task DeleteUserAction()
        {
            Analytics.TrackEvent("SettingsPersonal.DeleteUser");
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // The dialog's task yields true when the first button, the upper-cased delete
                // label, is chosen, and false on cancel.
                var confirmed = await _dialogService.ShowMessage(TalsaliaResources.ProfileDeleteConfirmationText,
                    TalsaliaResources.ConfirmationText,
                    TalsaliaResources.DeleteButtonText.ToUpperInvariant(),
                    TalsaliaResources.CancelButtonText.ToUpperInvariant(),
                    null);

                // Returning here still runs the finally block, so IsBusy is reset when the user
                // cancels.
                if (!confirmed)
                {
                    return;
                }

                var response = await _profileService.DeleteUser(Settings.SessionTicket);
                // A null response ends the action without any message to the user.
                if (response != null)
                {
                    if (response.IsSuccessful)
                    {
                        // A LogoutMessage is broadcast under the "Logout" key for its subscribers,
                        // and then a toast confirms the deletion.
                        MessagingCenter.Send(new LogoutMessage(), "Logout");
                        _toastService.Show(TalsaliaResources.ProfileDeleteSuccessMessage);
                    }
                    else
                    {
                        // The server error code is mapped to a localized message and shown with a
                        // fixed OK button and an empty callback.
                        await _dialogService.ShowError(Talsalia.Helpers.ServerErrorMessages.GetLocalizedMessage(response.ErrorCode), TalsaliaResources.UserDeleteFailedMessageText, "OK", () => { });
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
    }
}
