/*
 * Chains the billing entry fields so that completing one moves focus to the next, in the order
 * company name, tax number, zip code, city, street name, house number. Each Completed handler goes
 * through the shared Focus helper, which on Android first scrolls the page's scroll view to bring
 * the target into view.
 */
using System;
using System.Threading.Tasks;
using Talsalia.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    /// <summary>
    ///     This page allows the user to set billing information.
    /// </summary>
    public partial class SettingsPaymentsPage : BindableContentPage
    {
        public SettingsPaymentsPage()
        {
            InitializeComponent();

            // Sets the back button text shown on pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, Resource.TalsaliaResources.BackButtonText);
        }
        

        private async void BillingCompanyName_Completed(object sender, EventArgs e)
        {
            await Focus(BillingCompanyTaxNumber);
        }

        private async void BillingCompanyTaxNumber_Completed(object sender, EventArgs e)
        {
            await Focus(BillingAddressZipCode);
        }

        private async void BillingAddressZipCode_Completed(object sender, EventArgs e)
        {
            await Focus(BillingAddressCity);
        }

        private async void BillingAddressCity_Completed(object sender, EventArgs e)
        {
            await Focus(BillingAddressStreetName);
        }

        private async void BillingAddressStreetName_Completed(object sender, EventArgs e)
        {
            await Focus(BillingAddressHouseNumber);
        }

        private void BillingAddressHouseNumber_Completed(object sender, EventArgs e)
        {
        }

        private void InvoiceRequiredSwitch_Toggled(object sender, ToggledEventArgs e)
        {
        }


        private async Task Focus(VisualElement element)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // Places the target at the top of the scroll view, with animation, and awaits the
                // scroll before focusing.
                await PaymentsScrollView.ScrollToAsync(element, ScrollToPosition.Start, true);
            }

            element.Focus();
        }
    }
}
