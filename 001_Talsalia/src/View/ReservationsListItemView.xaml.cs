/*
 * Code-behind for a list cell built from compiled XAML; the constructor does nothing beyond
 * loading the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReservationsListItemView : ViewCell
    {
        public ReservationsListItemView()
        {
            InitializeComponent();
        }
    }
}
