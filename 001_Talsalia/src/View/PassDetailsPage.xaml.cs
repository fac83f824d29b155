/*
 * Page that titles its back button on construction, wiggles NavigationImage each time it appears,
 * and briefly shrinks any tapped Image as press feedback.
 */
using Talsalia.Helpers;
using Talsalia.Resource;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    public partial class PassDetailsPage : ContentPage
    {
        public PassDetailsPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }

        protected override async void OnAppearing()
        {
            // Awaited first, so base.OnAppearing runs only after the wiggle finishes.
            await AnimationHelper.WiggleAnimationAsync(NavigationImage);

            base.OnAppearing();
        }

        void Icon_Tapped(object sender, EventArgs e)
        {
            Image icon = sender as Image;

            if (icon != null)
            {
                // Shrinks to 95% and back, 50 ms each way, on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await icon.ScaleTo(0.95, 50, Easing.CubicOut);
                    await icon.ScaleTo(1, 50, Easing.CubicOut);
                });
            }
        }
    }
}
