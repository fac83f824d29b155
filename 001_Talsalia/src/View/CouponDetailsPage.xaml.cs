/*
 * Code-behind for a page that adds no behaviour of its own and only loads its XAML-defined layout.
 */
using Talsalia.Resource;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CouponDetailsPage : BindableContentPage
    {
        public CouponDetailsPage()
        {
            // Builds the XAML content; anything added later to this constructor must come after
            // this call.
            InitializeComponent();
        }
    }
}
