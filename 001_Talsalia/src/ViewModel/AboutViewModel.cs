/*
 * Backs a page of app information and support links: each command records an analytics event, then
 * opens help or onboarding, a browser URL, a mail client or the store review page. Pages are
 * opened through the injected navigation service after their view model has been reset and fetched
 * from SimpleIoc. Every action puts its work in try/catch and sends failures to
 * Crashes.TrackError, so no exception leaves a command. The version label is set once in the
 * constructor from the running platform.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using MvvmHelpers.Commands;
using Talsalia.Helpers;
using Talsalia.Service.Interface;
using Plugin.StoreReview;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;

namespace Talsalia.ViewModel
{
    public class AboutViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;

        private bool _isBusy;
        private string _appVersion;

        public AboutViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            // The awaitable actions use AsyncCommand, and the review action, being synchronous,
            // uses RelayCommand. The two string commands receive the URL as their command
            // parameter.
            WhatIsItCommand = new AsyncCommand(WhatIsItAction);
            HelpCommand = new AsyncCommand(HelpAction);
            OpenUrlCommand = new AsyncCommand<string>(OpenUrlAction);
            OpenLocalizedUrlCommand = new AsyncCommand<string>(OpenLocalizedUrlAction);
            MailToCustomerServiceCommand = new AsyncCommand(MailToCustomerServiceAction);
            RequestReviewCommand = new RelayCommand(RequestReviewAction);

            // iOS shows the version and build joined by a dot, and Android shows the version
            // string alone. On any other platform AppVersion stays null.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    this.AppVersion = "v" + AppInfo.VersionString + "." + AppInfo.BuildString;
                    break;
                case Device.Android:
                    this.AppVersion = "v" + AppInfo.VersionString;
                    break;
            }
        }

        public ICommand WhatIsItCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand OpenUrlCommand { get; }
        public ICommand OpenLocalizedUrlCommand { get; }
        public ICommand MailToCustomerServiceCommand { get; }
        public ICommand RequestReviewCommand { get; }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                }
            }
        }

        public string AppVersion
        {
            get
            {
                return _appVersion;
            }
            private set
            {
                Set(() => AppVersion, ref _appVersion, value);
            }
        }

        private async Task HelpAction()
        {
            // The event is tracked before the try block, so it is recorded even when the
            // navigation below fails.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("SettingsAbout.Help");

            try
            {
                // The view model is reset and fetched again, and Url is assigned before the page
                // is pushed, so the URL for the user's language is already set when navigation
                // starts.
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                HelpViewModel vm = SimpleIoc.Default.GetInstance<HelpViewModel>();

                string helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, null);

                vm.Url = helpUrl;

                await _navigationService.PushModalAndWrapAsync("HelpPage");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async Task OpenUrlAction(string url)
        {
            // Analytics records the URL exactly as it was passed in. Any exception from opening it
            // is reported, not thrown.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("SettingsAbout.Url", new System.Collections.Generic.Dictionary<string, string>
            {
                { "Url", url }
            });

            try
            {
                await BrowserHelper.OpenBrowser(url);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async Task OpenLocalizedUrlAction(string url)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("SettingsAbout.Url", new System.Collections.Generic.Dictionary<string, string>
            {
                { "Url", url }
            });

            string localizedUrl = string.Empty;

            try
            {
                // Appends the user's language as a lang query value. For url "faq" and language
                // "de", the result is "faq?lang=de". The event above logs the URL without this
                // suffix.
                localizedUrl = string.Format("{0}?lang={1}", url, Settings.UserLanguage);
                await BrowserHelper.OpenBrowser(localizedUrl);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async Task MailToCustomerServiceAction()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("SettingsAbout.Email");

            string mailToUrl = string.Empty;

            try
            {
                // The mailto URI is built inside the try block, so an exception from the Uri
                // constructor is caught and reported like one from Launcher.
                mailToUrl = string.Format("mailto:{0}", Settings.CustomerServiceEmail);

                await Launcher.OpenAsync(new Uri(mailToUrl));
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void RequestReviewAction()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("SettingsAbout.Review");

            try
            {
                // Each platform opens the store page with its own identifier from Settings. Other
                // platforms do nothing.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        CrossStoreReview.Current.OpenStoreReviewPage(Settings.IOsAppleId);
                        break;
                    case Device.Android:
                        CrossStoreReview.Current.OpenStoreReviewPage(Settings.AndroidPackageId);
                        break;
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async Task WhatIsItAction()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("SettingsAbout.WhatIsThis");

            try
            {
                // The onboarding view model is reset before the modal push, in the same
                // reset-then-navigate order as HelpAction.
                ViewModelLocator.ResetViewModel<OnBoardingViewModel>();
                
                await _navigationService.PushModalAndWrapAsync("OnBoardingPage");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
