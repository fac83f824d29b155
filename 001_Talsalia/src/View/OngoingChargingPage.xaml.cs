/*
 * Loads the charging page's XAML layout and sets a localized back-button title.
 */
namespace Talsalia.View {
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms;
    using Talsalia.Resource;
    
    
    public partial class OngoingChargingPage : BindableContentPage {
        
        public OngoingChargingPage() {
            this.InitializeComponent();
            // Applies to the back button on pages pushed on top of this one, not on this page
            // itself.
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
