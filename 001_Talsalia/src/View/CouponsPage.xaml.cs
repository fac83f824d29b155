/*
 * Code-behind for the coupons page that loads its compiled XAML and sets the back-button title
 * shown on pages pushed above it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talsalia.Resource;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CouponsPage : ContentPage
    {
        public CouponsPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
