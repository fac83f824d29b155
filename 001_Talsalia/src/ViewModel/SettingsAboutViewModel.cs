/*
 * Backs the About screen in settings. Each bindable command logs an App Center analytics event,
 * then opens a help page, the onboarding page, a browser URL, the mail client or the store review
 * page. For the help page, the command resets HelpViewModel in the locator, fetches the current
 * instance from SimpleIoc and sets its Url before pushing the page modally. Every action catches
 * its exceptions and reports them through Crashes.TrackError instead of letting them reach the UI.
 * The version string is read once, at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Exceptions;
using Talsalia.Service.Interface;
using Plugin.StoreReview;
using Version.Plugin;
using Xamarin.Auth;
using Xamarin.Forms;

namespace Talsalia.ViewModel
{
    public class SettingsAboutViewModel : ViewModelBase
    {
        #region Fields
        private readonly INavigationService _navigationService;
        private readonly ILocalize _localizeService;
        private bool _isBusy;
        private string _appVersion;
        #endregion

        #region Constructor
        public SettingsAboutViewModel(INavigationService navigationService, ILocalize localizeService)
        {
            // The service instances are provided by through IoC and are already initilalised

            _navigationService = navigationService;
            _localizeService = localizeService;

            // Each command is built with keepTargetAlive false, so MvvmLight reaches its action
            // through a weak reference to this view model. None of them has a can-execute check,
            // so all of them stay enabled.
            WhatIsItCommand = new RelayCommand(WhatIsItAction, false);
            HelpCommand = new RelayCommand(HelpAction, false);
            OpenUrlCommand = new RelayCommand<string>(OpenUrlAction, false);
            OpenLocalizedUrlCommand = new RelayCommand<string>(OpenLocalizedUrlAction, false);
            MailToCustomerServiceCommand = new RelayCommand(MailToCustomerServiceAction, false);
            RequestReviewCommand = new RelayCommand(RequestReviewAction, false);

            // Prefixes the version the plugin reports, so a version of 1.4.2 is shown as v1.4.2.
            AppVersion = $"v{CrossVersion.Current.Version}";

        }

        #endregion

        #region PropertySetter/Getter - Busy & Dirty & other
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                }
            }
        }

        public string AppVersion
        {
            get => _appVersion;
            private set => Set(() => AppVersion, ref _appVersion, value);
        }

        #endregion

        #region Bindable Commands

        public ICommand WhatIsItCommand { get; private set; }

        private async void HelpAction()
        {

            Analytics.TrackEvent("SettingsAbout.Help");

            try
            {
                // Evil hack!!!! set the view model on the help page 
                ViewModelLocator.ResetViewModel<HelpViewModel>();
                // Fetched after the reset, so the Url below is set on the instance the locator now
                // holds.
                var vm = SimpleIoc.Default.GetInstance<HelpViewModel>();

                // Determine the current help URL
                var helpUrl = Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, null);

                // No help section is passed here, unlike the car settings help command, which
                // passes its command parameter as the section.
                vm.Url = helpUrl;

                // The Url is set before the push so that the page has it when it binds.
                await _navigationService.PushModalAndWrapAsync("HelpPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public ICommand HelpCommand { get; private set; }


        private void OpenUrlAction(string url)
        {
            // The requested URL is logged as an event property before the browser is opened, so
            // the event is sent even if opening fails.
            Analytics.TrackEvent("SettingsAbout.Url", new Dictionary<string, string>
            {
                {"Url", url},
            });

            try
            {
                BrowserHelper.OpenBrowser(url);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public ICommand OpenUrlCommand { get; private set; }

        private void OpenLocalizedUrlAction(string url)
        {
            Analytics.TrackEvent("SettingsAbout.Url", new Dictionary<string, string>
            {
                {"Url", url},
            });

            var localUrl = string.Empty;

            try
            {
                // Appends the user's language as a lang query parameter, so an input of …/terms
                // with language en becomes …/terms?lang=en.
                localUrl = $"{url}?lang={Settings.UserLanguage}";
                BrowserHelper.OpenBrowser(localUrl);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public ICommand OpenLocalizedUrlCommand { get; private set; }
        
        private void MailToCustomerServiceAction()
        {
            Analytics.TrackEvent("SettingsAbout.Email");

            var mailToUrl = string.Empty;

            try
            {
                // Builds a mailto URI from the configured address; failures in Uri construction or
                // OpenUri are caught below.
                mailToUrl = $"mailto:{Settings.CustomerServiceEmail}";
                Device.OpenUri(new Uri(mailToUrl));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public ICommand MailToCustomerServiceCommand { get; private set; }

        private void RequestReviewAction()
        {
            Analytics.TrackEvent("SettingsAbout.Review");

            try
            {
                // Each store needs its own identifier: the Apple app id on iOS and the package id
                // on Android. On any other platform nothing is opened.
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
                Crashes.TrackError(ex);
            }
        }

        public ICommand RequestReviewCommand { get; private set; }

        private void WhatIsItAction()
        {
            Analytics.TrackEvent("SettingsAbout.WhatIsThis");

            try
            {
                // Evil hack!!!! set the view model on the page to be pushed 
                ViewModelLocator.ResetViewModel<OnBoardingViewModel>();

                // Only the onboarding view model is reset; unlike the help action, it gets no
                // further setup before its page is pushed.
                _navigationService.PushModalAndWrapAsync("OnBoardingPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #endregion
    }
}
