/*
 * Builds a Xamarin.Forms page from its compiled XAML, sets the back-button title that pages pushed
 * on top of it will show, and hides its navigation bar on every platform except Android.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talsalia.Resource;

namespace Talsalia.View
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupOrLoginPage : BindableContentPage
	{
        public SignupOrLoginPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);

            // Any platform whose name is not exactly "Android", iOS included, loses the bar.
            if (Device.RuntimePlatform != "Android")
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }
    }
}
