/*
 * Code-behind for a password-reset page that sets the back-button title and resets the login view
 * model whenever the page leaves the screen.
 */
using Talsalia.Resource;
using Talsalia.ViewModel;
using Xamarin.Forms;

namespace Talsalia.View
{
	public partial class ResetPasswordPage : ContentPage
	{
		public ResetPasswordPage()
		{
			InitializeComponent();

			// This title is shown on the back button of pages pushed on top of this one, not on
			// this page.
			NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
		}

		protected override void OnDisappearing()
		{
			ViewModelLocator.ResetViewModel<LoginViewModel>();
			base.OnDisappearing();
		}
	}
}
