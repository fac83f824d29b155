using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlFilePath("View\\MyBookingsPage.xaml")]
    public partial class MyBookingsPage : BindableContentPage
    {
    }
}
