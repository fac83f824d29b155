/*
 * Builds the charging details page from its paired XAML markup; the constructor adds no logic of
 * its own.
 */
using Xamarin.Forms;

using Talsalia.Resource;
using Talsalia.Models;
using Talsalia.ViewModel;
using Talsalia.View.Controls;
using Talsalia.Converters;

namespace Talsalia.View
{
    public partial class ChargingDetailsPage : BindableContentPage
    {
        public ChargingDetailsPage()
        {
            // Loads the XAML layout, so named elements exist only after this call.
            this.InitializeComponent();
        }
    }
}
