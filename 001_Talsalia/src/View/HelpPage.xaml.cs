/*
 * Help page loaded from its XAML. Pages pushed above it show the localized back-button text.
 */
using Talsalia.Resource;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this,TalsaliaResources.BackButtonText);
        }
    }
}
