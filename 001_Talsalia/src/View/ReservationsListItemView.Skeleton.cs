// SKELETON: stands in for the list-item view MyBookingsPage.xaml names, which is missing until it comes into the build; delete this file then.
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class ReservationsListItemView : ViewCell
    {
        public ReservationsListItemView()
        {
        }
    }
}
