/*
 * Moves keyboard focus through the personal settings entries as each one is completed: name
 * fields, then email if it is enabled, then phone number. The order of first and last name depends
 * on the user language setting, and on Android the page scrolls the next entry to the top before
 * focusing it.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SettingsPersonalPage : ContentPage
    {
        public SettingsPersonalPage()
        {

            InitializeComponent();
            // Passes the localized back button text to the NavigationPage back-button setting for
            // this page.
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }

        private async void FirstName_Completed(object sender, EventArgs e)
        {
            // With language "hu", last name comes first, so finishing first name moves on to the
            // contact fields.
            if (Settings.UserLanguage == "hu")
            {
                // A disabled email entry is skipped, so focus goes straight to phone number.
                if (Email.IsEnabled)
                {
                    await Focus(Email);
                }
                else
                {
                    await Focus(PhoneNumber);
                }

            }
            else
            {
                LastName.Focus();
            }
        }

        private async void LastName_Completed(object sender, EventArgs e)
        {
            if(Settings.UserLanguage == "hu")
            {
                // Uses plain Focus without scrolling, unlike the Focus helper.
                FirstName.Focus();
            }
            else
            {
                if (Email.IsEnabled)
                {
                    await Focus(Email);
                }
                else
                {
                    await Focus(PhoneNumber);
                }

            }
        }

        private async void Email_Completed(object sender, EventArgs e)
        {
            await Focus(PhoneNumber);
        }

        /// <summary>
        /// Phone number ends the chain, so completing it moves focus nowhere.
        /// </summary>
        private void PhoneNumber_Completed(object sender, EventArgs e)
        {
        }

        private async Task Focus(VisualElement element)
        {
            if(Device.RuntimePlatform == Device.Android)
            {
                // Scrolls the target entry to the start of the scroll view, with animation, before
                // it takes focus.
                await PersonalScrollView.ScrollToAsync(element, ScrollToPosition.Start, true);
            }
            element.Focus();
        }
    }
}
