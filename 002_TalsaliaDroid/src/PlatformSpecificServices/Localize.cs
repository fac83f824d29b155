using System.Globalization;
using System.Threading;
using Talsalia.Service.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(Talsalia.Droid.PlatformSpecificServices.Localize))]
namespace Talsalia.Droid.PlatformSpecificServices
{
    /// <summary>
    /// The app's culture follows Java's default locale, which LocaleManager sets; the device's own
    /// language is the one of the application context's configuration.
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return ToCultureInfo(Java.Util.Locale.Default);
        }

        public CultureInfo GetDeviceDefaultCultureInfo()
        {
            return ToCultureInfo(Android.App.Application.Context.Resources.Configuration.Locale);
        }

        public void SetCultureInfoLocale(CultureInfo newCultureInfo)
        {
            LocaleManager.UpdateResources(Android.App.Application.Context, newCultureInfo.TwoLetterISOLanguageName);

            Thread.CurrentThread.CurrentCulture = newCultureInfo;
            Thread.CurrentThread.CurrentUICulture = newCultureInfo;
            CultureInfo.DefaultThreadCurrentCulture = newCultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = newCultureInfo;

            // On .NET the culture set above flows only with the calling (often async) code, so the
            // main thread takes it too: what the user does next is shown in the new language.
            Device.BeginInvokeOnMainThread(() =>
            {
                Thread.CurrentThread.CurrentCulture = newCultureInfo;
                Thread.CurrentThread.CurrentUICulture = newCultureInfo;
            });
        }

        // Java writes en_US where .NET writes en-US; a language .NET does not know falls back to English.
        private static CultureInfo ToCultureInfo(Java.Util.Locale locale)
        {
            try
            {
                return new CultureInfo(locale.ToString().Replace('_', '-'));
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    return new CultureInfo(locale.Language);
                }
                catch (CultureNotFoundException)
                {
                    return new CultureInfo("en");
                }
            }
        }
    }
}
