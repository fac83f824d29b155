// SKELETON: stands in for SearchOnMapPage.xaml and .xaml.cs until it comes into the build; delete this file then.
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class SearchOnMapPage : ContentPage
    {
        public SearchOnMapPage()
        {
        }
    }
}
