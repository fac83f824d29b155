/*
 * Builds the page from its XAML and sets a localized back-button title.
 */
using Talsalia.Resource;
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class AddNewCarPage : ContentPage
	{
        public AddNewCarPage ()
		{
			InitializeComponent ();
            // The title shows on the back button of pages pushed above this one.
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
		}
    }
}
