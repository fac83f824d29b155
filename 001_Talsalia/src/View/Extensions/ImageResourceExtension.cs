/*
 * XAML markup extension that turns a Source resource name into an embedded-resource ImageSource.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View.Extensions
{
    [ContentProperty ("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue (IServiceProvider serviceProvider)
        {
            // A missing Source yields null instead of an image source.
            if (Source == null) return null;

            var imageSource = ImageSource.FromResource (Source);
            return imageSource;
        }
    }
}
