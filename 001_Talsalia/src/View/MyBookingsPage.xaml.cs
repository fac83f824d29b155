using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    public partial class MyBookingsPage : BindableContentPage
    {

        public MyBookingsPage()
        {
           InitializeComponent();
        }

       
        protected override bool OnBackButtonPressed()
        {
           
            App.ConfirmExit();
            // Returning true marks the back press as handled, so Xamarin.Forms does not pop the
            // page or close the app itself.
            return true;
        }


    }
}
