/*
 * Builds the page's XAML-defined layout and sets the localized back-button caption that pages
 * pushed on top of it show.
 */
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class SettingsCouponsPage : ContentPage
    {
        public SettingsCouponsPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, Resource.TalsaliaResources.BackButtonText);
        }
    }
}
