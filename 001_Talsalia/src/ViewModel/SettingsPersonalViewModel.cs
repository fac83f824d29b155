/*
 * Backs a personal settings screen that edits a ProfilePersonalModel: any PropertyChanged on that
 * model sets IsDirty, which enables SaveCommand while nothing is running. Save validates the model
 * and sends it through IProfileService. On success it either switches the app culture and returns
 * to the main page, when the chosen language differs from the stored Settings.UserLanguage, or
 * pops back. It then opens phone verification if the server reports a changed number. The other
 * commands copy ShortId to the clipboard with a toast, or open the phone verification page
 * directly.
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
using Talsalia.Model;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;

using Plugin.Share;

using TalsaliaResources = Talsalia.Resource.TalsaliaResources;

namespace Talsalia.ViewModel
{
    public class SettingsPersonalViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IProfileService _profileService;
        private readonly ILocalize _localize;
        private readonly IToastService _toastService;

        private bool _isBusy;
        private bool _isDirty;
        private ProfilePersonalModel _profileData;
        private string _errorMessage;

        private int _firstNamePosition;
        private int _lastNamePosition;

        /// <summary>
        /// Gets the SaveCommand.
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Gets the PhoneNumberVerificationCommand.
        /// </summary>
        public ICommand PhoneNumberVerificationCommand { get; private set; }

        /// <summary>
        /// Gets the CopyShortIdCommand.
        /// </summary>
        public ICommand CopyShortIdCommand { get; private set; }

        public SettingsPersonalViewModel(
            INavigationService navigationService,
            IProfileService profileService,
            ILocalize localize,
            IToastService toastService)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _localize = localize;
            _toastService = toastService;

            // Save is enabled only when idle and the model has unsaved changes.
            SaveCommand = new RelayCommand(SaveAction, () => !IsBusy && IsDirty);
            PhoneNumberVerificationCommand = new RelayCommand(PhoneNumberVerificationAction, () => !IsBusy);
            CopyShortIdCommand = new RelayCommand(CopyShortIdAction, () => !IsBusy);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Only Save and PhoneNumberVerification are re-evaluated when the busy state
                // changes.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(SaveCommand);
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(PhoneNumberVerificationCommand);
                }
            }
        }

        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                // Set returns true only on an actual change, so Save's CanExecute is refreshed
                // only then.
                if (Set(() => IsDirty, ref _isDirty, value))
                {
                    CommandExtensions.RaiseCanExecuteChangedOnCommand(SaveCommand);
                }
            }
        }

        public ProfilePersonalModel ProfileData
        {
            get => _profileData;
            set
            {
                // The handler moves from the old model to the new one, so only the current model
                // can mark the screen dirty. Replacing the model does not reset IsDirty.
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
            get => _errorMessage;
            set => Set(() => ErrorMessage, ref _errorMessage, value);
        }

        public int FirstNamePosition
        {
            get => _firstNamePosition;
            set
            {
                Set(() => FirstNamePosition, ref _firstNamePosition, value);
            }
        }

        public int LastNamePosition
        {
            get => _lastNamePosition;
            set
            {
                Set(() => LastNamePosition, ref _lastNamePosition, value);
            }
        }

        private void ProfileData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change counts, including one that restores the original value.
            IsDirty = true;
        }

        private void CopyShortIdAction()
        {
            // The event is tracked before the busy check, so ignored taps are counted too.
            Analytics.TrackEvent("SettingsPersonal.TalsaliaIdCopy");
            if (IsBusy) return;

            try
            {
                // No await follows, so busy is set and cleared within this single call.
                IsBusy = true;

                // Copy the Talsalia Id
                CrossShare.Current.SetClipboardText(ProfileData.ShortId);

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

        private async void SaveAction()
        {
            Analytics.TrackEvent("SettingsPersonal.Save");
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                // When validation fails, nothing is sent and ErrorMessage is not touched.
                if (ProfileData.ValidateProfilePersonalData())
                {
                    ProfilePersonalSaveResponseDto response = await _profileService.SaveProfilePersonalAsync(Settings.SessionTicket, ProfileData.ToDto());
                    if (response.Success)
                    {
                        // IsDirty is cleared before navigating away so the Save button is
                        // disabled.
                        IsDirty = false;

                        // The stored language code is compared with the selected one. When they
                        // differ, the new culture is applied, saved to Settings, the search view
                        // model is reset, and the app goes to main page 0 instead of popping.
                        if(Settings.UserLanguage != ProfileData.SelectedLanguage.Code)
                        {
                            // Switching language
                            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(ProfileData.SelectedLanguage.Code);

                            _localize.SetCultureInfoLocale(ci);

                            // Keep the new language
                            Settings.UserLanguage = ProfileData.SelectedLanguage.Code;

                            ViewModelLocator.ResetViewModel<SearchOnMapViewModel>();
                            App.GoToMainPage(0);
                        }
                        else
                        {
                            await _navigationService.PopAsync();
                        }

                        // This check runs after either navigation branch, so the verification
                        // modal opens over whichever page is now shown.
                        if (response.PhoneNumberChanged)
                        {
                            // The verification view model is set up the same way
                            // PhoneNumberVerificationAction does it.
                            ViewModelLocator.ResetViewModel<VerifyMobileViewModel>();
                            VerifyMobileViewModel vm = SimpleIoc.Default.GetInstance<VerifyMobileViewModel>();
                            vm.PhoneNumber = ProfileData.PhoneNumber;
                            vm.SkipBankcardRegistration = true;
                            await _navigationService.PushModalAndWrapAsync("VerifyMobilePage");
                        }
                    }
                    else
                    {
                        // The phone number error is moved to the field-level message and removed
                        // from the list, so it is not repeated in ErrorMessage. Only the remaining
                        // codes are combined into ErrorMessage.
                        if (response.Errors.Contains("error_invalid_phone_number"))
                        {
                            ProfileData.PhoneNumberValidationMessage = ServerErrorMessages.GetLocalizedMessage("error_invalid_phone_number");
                            response.Errors.Remove("error_invalid_phone_number");
                        }
                        ErrorMessage = ServerErrorMessages.GetLocalizedMessage(response.Errors);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a network failure, is shown as the generic server
                // error.
                ErrorMessage = Talsalia.Resource.ServerErrorMessages.UnknownServerErrorMessage;
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void PhoneNumberVerificationAction()
        {
            // Need to reset the ViewModel, so it starts from scratch.
            try
            {
                // This action neither checks nor sets IsBusy and tracks no analytics event.
                // Failures are only logged to Crashes.
                ViewModelLocator.ResetViewModel<VerifyMobileViewModel>();
                VerifyMobileViewModel vm = SimpleIoc.Default.GetInstance<VerifyMobileViewModel>();
                vm.PhoneNumber = ProfileData.PhoneNumber;
                vm.SkipBankcardRegistration = true;
                await _navigationService.PushModalAndWrapAsync("VerifyMobilePage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);                
            }
        }

        /// <summary>
        /// No subscriptions are made in this class, so only the base cleanup runs.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
