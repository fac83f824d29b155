/*
 * Creates a context whose resources use the given language and also sets that locale as the
 * process-wide Java default. From Android 4.2 it returns a new configuration context; below that
 * it updates the existing Resources in place and returns the same context.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using GalaSoft.MvvmLight.Messaging;
using Java.Util;

namespace Talsalia.Droid
{
    class LocaleManager
    {
        public static Context UpdateResources(Context context, String language)
        {
            var locale = new Locale(language);
            Locale.Default = locale;

            Resources resources = context.Resources;
            // The configuration is copied first, so the locale change is applied to the copy and
            // not to the Resources' own configuration object.
            Configuration configuration = new Configuration(resources.Configuration);

            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.JellyBeanMr1)
            {
                configuration.SetLocale(locale);
                context = context.CreateConfigurationContext(configuration);
            }
            else
            {
                configuration.SetLocale(locale);
                resources.UpdateConfiguration(configuration, resources.DisplayMetrics);
            }

            return context;
        }
    }
}
