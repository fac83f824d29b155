/*
 * Code-behind for a signup page that moves focus from the email entry to the password entry when
 * the email is completed, and toggles password masking together with its eye icon.
 */
using System;
using Microsoft.AppCenter.Analytics;
using Talsalia.Resource;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupStartPage : ContentPage
    {
        public SignupStartPage ()
        {
			InitializeComponent ();
			NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }

        void Email_Completed(object sender, EventArgs e)
        {
            Password.Focus();
        }

		public void ShowPassword
            (object sender, EventArgs e)
        {
            Password.IsPassword = !Password.IsPassword;
			// The icon follows the new state: masked text shows eye.png and revealed text shows
			// eye_crossed.png.
			ShowPasswordImage.Source = Password.IsPassword ? "eye.png" : "eye_crossed.png";
        }
    }
}
