/*
 * Builds a compiled-XAML page whose constructor loads its layout, then sets a localized
 * back-button title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talsalia.Resource;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServerUnavailablePage : BindableContentPage
    {
        public ServerUnavailablePage()
        {
            InitializeComponent();

            // This title labels the back button on pages pushed above this one, not on this page
            // itself.
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
