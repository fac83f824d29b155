using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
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
    /// Shows the changed terms of service and privacy policy as a modal the driver cannot leave
    /// without accepting. App's registration check opens it and stops there; accepting lets that
    /// check go on where it stopped.
    /// </summary>
    public class AcceptLatestTOSAndPrivacyPolicyViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly IProfileService _profileService;
        readonly IDialogService _dialogService;
        readonly ILocalize _localizeService;

        bool _isBusy;
        string _url;

        public ICommand AcceptCommand { get; private set; }

        public AcceptLatestTOSAndPrivacyPolicyViewModel(
            INavigationService navigationService,
            IProfileService profileService,
            IDialogService dialogService,
            ILocalize localizeService)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _dialogService = dialogService;
            _localizeService = localizeService;

            // The page is shown in the current language, as the legal links in the settings are.
            Url = string.Format("{0}?lang={1}", Settings.LatestTermsAndPrivacyPolicyUrl, _localizeService.GetCurrentCultureInfo().TwoLetterISOLanguageName);

            AcceptCommand = new RelayCommand(AcceptAction, () => !IsBusy);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    AcceptCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public string Url
        {
            get => _url;
            set => Set(() => Url, ref _url, value);
        }

        async void AcceptAction()
        {
            Analytics.TrackEvent(AppCenterMessages.AcceptLatestTOSAndPrivacyPolicy);

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                TermsAcceptResponseDto result = await _profileService.AcceptTerms(
                    Settings.SessionTicket,
                    new[] { TermsOfUseType.TERMS_OF_SERVICE, TermsOfUseType.PRIVACY_POLICY });

                if (result != null && result.IsSuccessful)
                {
                    IsBusy = false;

                    await _navigationService.PopModalAsync();

                    // The check that opened this page stopped at the terms. It goes on with the
                    // values App uses at start-up: the phone is checked, the bank card is not.
                    MessagingCenter.Send(new CompleteRegistrationMessage
                    {
                        SkipPhoneNumberCheck = false,
                        SkipBankCardRegistration = true
                    }, "CompleteRegistration");

                    // With the terms accepted, the guest reservation and company invitation the
                    // check held back are processed, as App does after a passed check.
                    await App.ProcessGuestReservation();
                    await App.ProcessCompanyInvitation();
                }
                else
                {
                    var message = string.IsNullOrWhiteSpace(result?.ErrorCode)
                        ? TalsaliaResources.FailedToAcceptTermsMessage
                        : ServerErrorMessages.GetLocalizedMessage(result.ErrorCode);

                    await _dialogService.ShowError(message, TalsaliaResources.ErrorText, "OK", () => { });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await _dialogService.ShowError(TalsaliaResources.FailedToAcceptTermsMessage, TalsaliaResources.ErrorText, "OK", () => { });
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
