/*
 * Code-behind for the legal page that loads its XAML and sets the back-button text used by pages
 * pushed on top.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talsalia.Resource;

namespace Talsalia.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LegalPage : ContentPage
	{
		public LegalPage ()
		{
			InitializeComponent ();
            NavigationPage.SetBackButtonTitle (this, TalsaliaResources.BackButtonText);
        }
	}
}
