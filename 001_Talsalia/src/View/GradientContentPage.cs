/*
 * Content page holding start and end background colors, which the class itself never reads.
 */
using Xamarin.Forms;

namespace Talsalia.View
{
    public class GradientContentPage : ContentPage
    {
        public Color BackgroundStartColor {get; set;}
        public Color BackgroundEndColor {get; set;}

        public GradientContentPage()
        {
        }
    }
}
