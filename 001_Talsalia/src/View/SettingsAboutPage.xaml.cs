/*
 * Code-behind for a settings page built from compiled XAML; besides loading the markup it sets the
 * localized title of the back button leading back to it.
 */
using Talsalia.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsAboutPage : ContentPage
    {
        public SettingsAboutPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
