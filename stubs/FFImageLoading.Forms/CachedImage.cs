// Stand-in for the Xamarin.FFImageLoading.Forms NuGet package, which is not served here: CachedImage
// is the Xamarin.Forms Image (Source, Aspect) plus FFImageLoading's CacheDuration, how long a
// downloaded image may be reused (null: the library's default). Nothing downloads or caches images
// here, so the duration is only kept.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty CacheDurationProperty =
            BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage));

        public TimeSpan? CacheDuration
        {
            get { return (TimeSpan?)GetValue(CacheDurationProperty); }
            set { SetValue(CacheDurationProperty, value); }
        }
    }
}
