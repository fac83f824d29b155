/*
 * A page built from compiled XAML.
 */
using Talsalia.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyReservationPage : BindableContentPage
    {
        public CompanyReservationPage()
        {
            InitializeComponent();
            // Sets the localized text shown on the back button of pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
