/*
 * Shows the pass booking details page, titling the back button from resources and wiggling the
 * navigation image each time the page appears.
 */
using FFImageLoading.Forms;
using Talsalia.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    public partial class PassBookingDetailsPage : BindableContentPage
    {
        public PassBookingDetailsPage()
        {
            InitializeComponent();
            // Sets the back button text that pages pushed on top of this one display.
            NavigationPage.SetBackButtonTitle(this, Resource.TalsaliaResources.BackButtonText);
        }

        protected override async void OnAppearing()
        {
            // Awaited, so base.OnAppearing runs only after the wiggle finishes.
            await AnimationHelper.WiggleAnimationAsync(NavigationImage);

            base.OnAppearing();
        }
    }
}
