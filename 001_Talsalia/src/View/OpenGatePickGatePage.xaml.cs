/*
 * Page built from its XAML markup; its constructor loads that markup, then sets the back-button
 * title from the app's resource text.
 */
#pragma warning disable 1591

namespace Talsalia.View {
    
    
    public partial class OpenGatePickGatePage : global::Xamarin.Forms.ContentPage {
        
        public OpenGatePickGatePage() {
            this.InitializeComponent();
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, global::Talsalia.Resource.TalsaliaResources.BackButtonText);
        }
    }
}

#pragma warning restore 1591
