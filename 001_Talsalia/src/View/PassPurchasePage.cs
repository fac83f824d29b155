using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PassPurchasePage : ContentPage
    {
        public PassPurchasePage()
        {
            // InitializeComponent creates the XAML controls, including StartDatePicker, which the
            // handler below relies on.
            InitializeComponent();
        }

        void ModifyStartDate_Taped(System.Object sender, System.EventArgs e)
        {
            // Focus runs queued on the UI thread; focusing the date picker opens its date
            // selection.
            Device.BeginInvokeOnMainThread(() => StartDatePicker.Focus());
        }
    }
}
