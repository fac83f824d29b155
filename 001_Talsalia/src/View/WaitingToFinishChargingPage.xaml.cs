/*
 * Builds the page from its compiled XAML, then sets the label that pages pushed on top of it show
 * on their back button.
 */
using Talsalia.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitingToFinishChargingPage : BindableContentPage
    {
        public WaitingToFinishChargingPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
