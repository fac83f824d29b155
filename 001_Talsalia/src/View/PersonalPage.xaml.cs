/*
 * Chains keyboard focus through the personal-data entries, with the name order depending on the
 * user language. With "hu" the order is last name, first name, then email or phone; otherwise it
 * is first name, last name, then email or phone. Email is skipped when it is disabled, and the
 * phone number ends the chain.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talsalia.Resource;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalPage : ContentPage
    {
        public PersonalPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }

        async void FirstName_Completed(object sender, EventArgs e)
        {
            if (Helpers.Settings.UserLanguage == "hu")
            {
                if (Email.IsEnabled)
                    await Focus(Email);
                else
                    await Focus(PhoneNumber);
            }
            else
            {
                // Calls the entry's own Focus rather than the page's Focus helper, so no Android
                // scroll happens for this step; the FirstName call in the "hu" branch below works
                // the same way.
                LastName.Focus();
            }
        }

        async void LastName_Completed(object sender, EventArgs e)
        {
            if (Helpers.Settings.UserLanguage == "hu")
            {
                FirstName.Focus();
            }
            else
            {
                if (Email.IsEnabled)
                    await Focus(Email);
                else
                    await Focus(PhoneNumber);
            }            
        }

        async void Email_Completed(object sender, EventArgs e)
        {
            await Focus(PhoneNumber);
        }

        void PhoneNumber_Completed(object sender, EventArgs e)
        {
            // This page is done.
        }

        async Task Focus(VisualElement element)
        {
            // Required for focus on Android.
            if (Device.RuntimePlatform == Device.Android)
            {
                await PersonalScrollView.ScrollToAsync(element, ScrollToPosition.End, true);
            }

            element.Focus();
        }
    }
}
