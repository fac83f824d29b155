namespace Talsalia.View {
    
    
    public partial class PositionInfoPage : Xamarin.Forms.ContentPage {
        
        public PositionInfoPage() {
            this.InitializeComponent();
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Talsalia.Resource.TalsaliaResources.BackButtonText);
        }
    }
}
