/*
 * Hosts the flyout menu and swaps its detail area when a menu entry is chosen, starting with the
 * map search page inside TalsaliaNavigationPage. GoToPage builds a new detail page only when the
 * requested type differs from the page currently shown. For the map page, it also sets the street
 * or lot parking mode on the shared SearchOnMapViewModel and asks the map to reinitialise through
 * an "InitMap" message.
 */
using System;
using Talsalia.Messages;
using Talsalia.ViewModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalaSoft.MvvmLight.Ioc;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TalsaliaFlyoutPage : FlyoutPage
    {
        public TalsaliaFlyoutPage()
        {
            InitializeComponent();
            Detail = new TalsaliaNavigationPage(new SearchOnMapPage()); 
        }

        public void GoToPage(Type typeOfPage, string code = null)
        {
            Page currentPage = null;
            if (Detail is TalsaliaNavigationPage)
            {
                currentPage = ((TalsaliaNavigationPage)Detail).CurrentPage;
            }
            else
            {
                currentPage = Detail;
            }

            // A null current page, or one of the same type, keeps the existing detail. Picking the
            // other map mode from the map page therefore reuses that page and only changes the
            // view model.
            if (currentPage != null && currentPage.GetType() != typeOfPage)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    currentPage.BindingContext = null;
                    Page newPage = (Page)Activator.CreateInstance(typeOfPage);
                    Detail = new TalsaliaNavigationPage(newPage);
                });
            }

            if (typeOfPage == typeof(SearchOnMapPage))
            {
                var searchOnMapVm = SimpleIoc.Default.GetInstance<SearchOnMapViewModel>();
                if (!string.IsNullOrWhiteSpace(code))
                {
                    // A non-blank code outside the two known ones leaves the mode unchanged but
                    // still refreshes the header icons.
                    switch (code)
                    {
                        case "SearchOnMapPage_on_street":
                            searchOnMapVm.IsStreetParkingMode = true;
                            break;
                        case "SearchOnMapPage_off_street":
                            searchOnMapVm.IsStreetParkingMode = false;
                            break;
                        default:
                            break;
                    }
                    searchOnMapVm.UpdateHeaderIcons();

                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send(new InitMapMessage()
                    {
                        LocateUser = true,
                        UseSearchPositionIfAvailable = true,
                        RefreshPinsOrZones = true,
                        ResetZoom = true
                    }, "InitMap");
                });

            }

            // Closes the flyout right away. The page swap and map message queued above may run
            // after this line.
            this.IsPresented = false;
        }
    }
}
