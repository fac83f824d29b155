// SKELETON: stands in for the page's XAML and code-behind until it comes into the build; delete this file then.
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class OpenEndedParkingLotProfilePage : ContentPage
    {
        public OpenEndedParkingLotProfilePage()
        {
        }
    }
}
