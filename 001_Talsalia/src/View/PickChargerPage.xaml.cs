/*
 * Code-behind for a page that loads its XAML layout, sets the back-button text shown on pages
 * pushed after it, and briefly shrinks and restores a tapped charger panel.
 */
using Talsalia.Resource;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickChargerPage : ContentPage
    {
        public PickChargerPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }

        private async void ChargerPanel_Tapped(object sender, System.EventArgs e)
        {
            var chargerPanel = (sender as Controls.ExtendedFrame);
            if (chargerPanel != null)
            {
                // Ignoring taps while a scale animation runs stops rapid taps from stacking
                // animations.
                if (!chargerPanel.AnimationIsRunning("ScaleTo"))
                {
                    // The awaits run in order: 50 ms down to 95% size, then 50 ms back to full
                    // size.
                    await chargerPanel.ScaleTo(0.95, 50, Easing.CubicOut);
                    await chargerPanel.ScaleTo(1, 50, Easing.CubicOut);
                }
            }
        }
    }
}
