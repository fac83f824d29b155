/*
 * XAML markup extension that supplies a constant true.
 */
using System;
using Xamarin.Forms.Xaml;

namespace Talsalia.View.Extensions
{
    public class LiveExtension : IMarkupExtension<bool>
    {
        public bool ProvideValue(IServiceProvider serviceProvider)
        {
            bool result = false;
            // Overwrites the initial false, so every call returns true.
            result = true;
            return result;
        }

        /// <summary>
        /// The non-generic interface entry point forwards to the typed method and boxes the bool.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

    }
}
