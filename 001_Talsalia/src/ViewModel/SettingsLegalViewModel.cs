/*
 * Opens legal documents in the external browser. The command parameter is a base URL, and the
 * device's current language is appended to it as a lang query parameter. Any failure is only sent
 * to crash tracking.
 */
using System;
using System.Windows.Input;

using GalaSoft.MvvmLight;

using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;

using Xamarin.Forms;

using Plugin.Share.Abstractions;
using Plugin.Share;

using Talsalia.Resource;
using Talsalia.Helpers;
using Talsalia.Service.Interface;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

namespace Talsalia.ViewModel
{
    public class SettingsLegalViewModel : ViewModelBase
    {
        private readonly ILocalize _localizeService;        

        private bool _isBusy;

        public ICommand OpenLocalizedUrlCommand { get; private set; }

        public SettingsLegalViewModel(ILocalize localizeService)
        {
            _localizeService = localizeService;

            OpenLocalizedUrlCommand = new RelayCommand<string>(
                OpenLocalizedUrlAction
            );
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {

                }
            }
        }

        /// <summary>
        /// For example, a base "terms" page on a device set to a Hungarian culture becomes
        /// "terms?lang=hu"; the two-letter ISO name drops any region part.
        /// </summary>
        private void OpenLocalizedUrlAction(string url)
        {
            var eventData = new Dictionary<string, string>
            {
                { "Url", url }
            };

            // The base URL is logged before the language suffix is added, so the analytics data is
            // the same for every language.
            Analytics.TrackEvent("SettingsLegal.Url", eventData);

            string destinationUrl = string.Empty;

            try
            {
                destinationUrl = string.Format("{0}?lang={1}", url, _localizeService.GetCurrentCultureInfo().TwoLetterISOLanguageName);

                BrowserHelper.OpenBrowser(destinationUrl);
            }
            catch (Exception ex)
            {
                // Errors from culture lookup or from opening the browser are logged only; the user
                // sees no message.
                Crashes.TrackError(ex);
            }
        }
    }
}
