/*
 * Builds the bookings page from compiled XAML, binds MyBookingsVM as its view model and sets a
 * localized title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyBookingsPage : BindableContentPage
    {
       	public MyBookingsPage()
       	{
            InitializeComponent();

            ViewModel = MyBookingsVM;
            Title = Resource.TalsaliaResources.MyPassesPageTitle;
            // The page starts busy, and this constructor never clears it.
            IsBusy = true;
        }
    }
}
