/*
 * Code-behind for a Xamarin.Forms page whose constructor loads its XAML layout.
 */
using System.Net.Http;
using Talsalia.ViewModel;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
	public partial class StreetParkingOngoingParkingPage : BindableContentPage
	{
		public StreetParkingOngoingParkingPage()
		{
			// Loads the XAML-declared elements, which must exist before any code uses them.
			InitializeComponent();
		}
	}
}
