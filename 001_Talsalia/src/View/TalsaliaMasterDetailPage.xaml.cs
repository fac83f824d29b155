/*
 * Switches the detail area of a master-detail page, which starts on the map search page, to a
 * fresh instance of a requested page type. Navigating to the map search page also sets the parking
 * mode on the shared view model from a code and posts an "InitMap" message. The master pane is
 * closed after every call.
 */
using Xamarin.Forms;
using Talsalia.Messages;
using Talsalia.ViewModel;
using Talsalia.Helpers;
using GalaSoft.MvvmLight.Ioc;

namespace Talsalia.View
{
    public partial class TalsaliaMasterDetailPage : MasterDetailPage
    {
        public TalsaliaMasterDetailPage()
        {
            InitializeComponent();
            Detail = new TalsaliaNavigationPage(new SearchOnMapPage());			
        }
        public void GoToPage(System.Type typeOfPage, string code=null)
        {
            Page currentPageOfDetail=null;

            // When Detail is a navigation page, the visible page is its CurrentPage rather than
            // the wrapper.
            if (Detail is TalsaliaNavigationPage)
            {
                currentPageOfDetail = ((TalsaliaNavigationPage)Detail).CurrentPage;
            }
            else
            {
                currentPageOfDetail = Detail;
            }

			// Requesting the type already shown leaves the existing page and its state in place.
			if (currentPageOfDetail!=null && currentPageOfDetail.GetType() != typeOfPage)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Clearing the binding context detaches the outgoing page from its view model
                    // before it is replaced.
                    currentPageOfDetail.BindingContext = null;

                    // The type must be a Page with a public parameterless constructor, or this
                    // line throws.
                    Page newPage = (Page)System.Activator.CreateInstance(typeOfPage);
                    Detail = new TalsaliaNavigationPage(newPage);
                });
            }
			if (typeOfPage==typeof(SearchOnMapPage))
			{
                SearchOnMapViewModel vm = SimpleIoc.Default.GetInstance<SearchOnMapViewModel>();
				if (!string.IsNullOrWhiteSpace(code))
				{
					// An unrecognised code leaves the parking mode unchanged, but the header icons
					// are still refreshed.
					switch (code)
					{
						case "SearchOnMapPage_on_street":
							vm.IsStreetParkingMode = true;
							break;
						case "SearchOnMapPage_off_street":
							vm.IsStreetParkingMode = false;
							break;
						default:
							break;
					}
                    vm.UpdateHeaderIcons();
                }
                // The message is sent whether or not the page was replaced.
                Device.BeginInvokeOnMainThread(() => {
                    MessagingCenter.Send(new InitMapMessage() { LocalizeUser = true, UseSearchPositionIfAvailable = true, RefreshPinsOrZones = true, ResetZoom = true }, "InitMap");
                });
			}
			IsPresented = false;
        }
    }
}
