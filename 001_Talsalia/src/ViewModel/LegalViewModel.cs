/*
 * Opens legal documents in a browser, appending the device's language as a query parameter. The
 * single command receives the base URL as its parameter and logs it to analytics. Any failure is
 * only reported to crash tracking.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmHelpers.Commands;
using Talsalia.Helpers;
using Talsalia.Service.Interface;

namespace Talsalia.ViewModel
{
    public class LegalViewModel : ViewModelBase
    {
        private readonly ILocalize _localizeService;

        private bool _isBusy;

        public ICommand OpenLocalizedUrlCommand { get; }

        public LegalViewModel(ILocalize localizeService)
        {
            _localizeService = localizeService;
            // The command parameter is the base URL to open.
            OpenLocalizedUrlCommand = new AsyncCommand<string>(OpenLocalizedUrlAction);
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

        private async Task OpenLocalizedUrlAction(string url)
        {
            Analytics.TrackEvent("SettingsLegal.Url",
                                 new Dictionary<string, string>
                                    { 
                                        { "Url", url }
                                    });
            string localizedUrl = string.Empty;
            try
            {
                string systemLanguage = _localizeService.GetCurrentCultureInfo().TwoLetterISOLanguageName;
                // The language is the two-letter ISO code of the current culture from the localize
                // service. For example, the base "terms" with culture de-DE gives "terms?lang=de".
                localizedUrl = $"{url}?lang={systemLanguage}";
                await BrowserHelper.OpenBrowser(localizedUrl);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
