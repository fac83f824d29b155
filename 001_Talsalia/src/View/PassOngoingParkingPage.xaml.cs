/*
 * Page that loads its XAML, sets the back button title, and wiggles NavigationImage whenever it
 * appears.
 */
using System;
using Talsalia.Helpers;
using Talsalia.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    public partial class PassOngoingParkingPage : BindableContentPage
    {
        public PassOngoingParkingPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }

        protected override async void OnAppearing()
        {
            // Awaited first, so base.OnAppearing runs only after the wiggle completes.
            await AnimationHelper.WiggleAnimationAsync(NavigationImage);
            
            base.OnAppearing();
        }
    }
}
