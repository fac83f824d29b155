/*
 * Page that labels the back button with a resource string and wiggles NavigationImage each time it
 * appears.
 */
using Talsalia.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    public partial class OpenEndedBookingDetailsPage : BindableContentPage
    {
        public OpenEndedBookingDetailsPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, Resource.TalsaliaResources.BackButtonText);
        }

        protected override async void OnAppearing()
        {
            // The base OnAppearing runs only after the wiggle animation has finished.
            await AnimationHelper.WiggleAnimationAsync(NavigationImage);
            base.OnAppearing();
        }
    }
}
