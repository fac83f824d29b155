/*
 * Xamarin.Forms page code-behind that sets its back-button title from resources and wiggles the
 * navigation image each time the page appears.
 */
using System;
using Talsalia.Helpers;
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class OpenEndedOngoingParkingPage : BindableContentPage
    {
        public OpenEndedOngoingParkingPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, Talsalia.Resource.TalsaliaResources.BackButtonText);
        }

        protected override async void OnAppearing()
        {
            // Awaited first, so base.OnAppearing runs only after the wiggle finishes.
            await AnimationHelper.WiggleAnimationAsync(NavigationImage);
            base.OnAppearing();
        }
    }
}
