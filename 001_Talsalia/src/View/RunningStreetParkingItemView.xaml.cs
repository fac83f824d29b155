/*
 * Code-behind for a list cell defined in compiled XAML; creating it only loads that markup and
 * nothing else.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RunningStreetParkingItemView : ViewCell
    {
        public RunningStreetParkingItemView()
        {
            InitializeComponent();
        }
    }
}
