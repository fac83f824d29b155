/*
 * Routes to the platform effect registered under this ID, carrying a settable EntryText.
 */
using Xamarin.Forms;

namespace Talsalia.View.Effects
{
    public class ShowHidePassEffect : RoutingEffect
    {
        public ShowHidePassEffect() : base("Xamarin.ShowHidePassEffect")
        {
        }

        public string EntryText { get; set; }
    }
}
