/*
 * Builds the page from its XAML layout and sets a localized back-button title.
 */
using Talsalia.Resource;
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class SettingsCarPage : BindableContentPage
    {
        public SettingsCarPage()
        {
            InitializeComponent();
            // This title shows on the back button of pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
