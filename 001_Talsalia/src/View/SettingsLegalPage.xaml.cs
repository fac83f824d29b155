/*
 * Builds the page's XAML layout, then sets its back-button title from a resource string.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talsalia.Resource;

namespace Talsalia.View
{
    public partial class SettingsLegalPage : ContentPage
    {
        public SettingsLegalPage()
        {
            InitializeComponent();
            // This text shows on the back button of pages pushed above this one, not on this page.
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
