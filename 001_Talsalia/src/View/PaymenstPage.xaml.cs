/*
 * Moves keyboard focus through the billing entries of the payments page as each one is completed,
 * in the order company name, tax number, zip code, city, street name and house number. Each step
 * goes through Focus. On Android, Focus first scrolls the page's scroll view to the next entry and
 * then focuses it.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talsalia.Resource;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentsPage : BindableContentPage
    {
        public PaymentsPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }

        async void BillingCompanyName_Completed(object sender, EventArgs e)
        {
            await Focus(BillingCompanyTaxNumber);
        }

        async void BillingCompanyTaxNumber_Completed(object sender, EventArgs e)
        {
            await Focus(BillingAddressZipCode);
        }

        async void BillingAddressZipCode_Completed(object sender, EventArgs e)
        {
            await Focus(BillingAddressCity);
        }

        async void BillingAddressCity_Completed(object sender, EventArgs e)
        {
            await Focus(BillingAddressStreetName);
        }

        async void BillingAddressStreetName_Completed(object sender, EventArgs e)
        {
            await Focus(BillingAddressHouseNumber);
        }

        void BillingAddressHouseNumber_Completed(object sender, EventArgs e)
        {
            // done
        }

        void InvoiceRequiredSwitch_Toggled(object sender, ToggledEventArgs e)
        {
        }

        /// <summary>
        /// Awaits the animated scroll before calling Focus, so on Android the entry is placed at
        /// the end of the visible area before it takes focus. Other platforms focus the entry
        /// directly.
        /// </summary>
        async Task Focus(VisualElement element)
        {
            // Required for focus on Android.
            if (Device.RuntimePlatform == Device.Android)
            {
                await PaymentsScrollView.ScrollToAsync(element, ScrollToPosition.End, true);
            }

            element.Focus();
        }
    }
}
