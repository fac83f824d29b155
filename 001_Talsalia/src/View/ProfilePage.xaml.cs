/*
 * Profile page code-behind that sets the back-button title and routes the hardware back button to
 * App.ConfirmExit.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talsalia.Resource;

namespace Talsalia.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfilePage : BindableContentPage
	{
		public ProfilePage ()
		{
			InitializeComponent ();
            NavigationPage.SetBackButtonTitle (this, TalsaliaResources.BackButtonText);
        }

        protected override bool OnBackButtonPressed()
        {
            App.ConfirmExit();
            // Returning true marks the press as handled, which suppresses the default back
            // navigation.
            return true;
        }
    }
}
