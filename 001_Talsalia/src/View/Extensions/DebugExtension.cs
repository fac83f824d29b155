using System;
using Xamarin.Forms.Xaml;

namespace Talsalia.View.Extensions
{
    public class DebugExtension : IMarkupExtension<bool>
    {
        public bool ProvideValue(IServiceProvider serviceProvider)
        {
            bool result = false;
#if DEBUG
            result = true;
#endif
            return result;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
