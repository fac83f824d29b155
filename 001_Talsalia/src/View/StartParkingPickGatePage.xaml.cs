/*
 * Loads the page's XAML layout, then sets the back-button caption that pages pushed after this one
 * show.
 */
using Talsalia.Resource;
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class StartParkingPickGatePage : ContentPage
    {
        public StartParkingPickGatePage()
        {
            InitializeComponent();

            // Change back text for next view
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
