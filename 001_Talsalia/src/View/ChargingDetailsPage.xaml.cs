/*
 * Builds the page from its XAML and sets its back-button label.
 */
using Talsalia.Resource;
using Talsalia.View.Controls;
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class ChargingDetailsPage : BindableContentPage
    {
        public ChargingDetailsPage()
        {
            InitializeComponent();

            // The label shows on pages pushed above this one.
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
