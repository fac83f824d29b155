/*
 * Loads the page's XAML layout and sets a localized back-button title.
 */
using Xamarin.Forms;

using Talsalia.Resource;

namespace Talsalia.View
{
	public partial class PassOpenGatePage : ContentPage
	{
		public PassOpenGatePage()
		{
			InitializeComponent();
			// Affects the back button on pages pushed above this one.
			NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
		}
	}
}
