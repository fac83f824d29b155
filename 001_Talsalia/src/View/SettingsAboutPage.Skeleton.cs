// SKELETON: stands in for the page, which is missing until it comes into the build; delete this file then.
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class SettingsAboutPage : ContentPage
    {
        public SettingsAboutPage()
        {
        }
    }
}
