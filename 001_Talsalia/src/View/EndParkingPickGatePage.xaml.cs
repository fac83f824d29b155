/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML layout and sets a localized
 * back button title.
 */
using Talsalia.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EndParkingPickGatePage : ContentPage
    {
        public EndParkingPickGatePage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the label applies to back buttons on pages pushed
            // from here.
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
