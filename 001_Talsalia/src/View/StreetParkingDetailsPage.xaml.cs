/*
 * Code-behind for a XAML page whose constructor only builds the page from its markup.
 */
using Talsalia.ViewModel;
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class StreetParkingDetailsPage : BindableContentPage
    {

        public StreetParkingDetailsPage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
