using System;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Resx = Talsalia.Resource.TalsaliaResources;

namespace Talsalia.View
{
    public partial class LoginPage
    {
        public LoginPage()
        {
            InitializeComponent();
            // Back-button text for pages pushed above this one.
            NavigationPage.SetBackButtonTitle(this, Resx.BackButtonText);
        }

        /// <summary>
        /// Resets the ViewModel of <see cref="LoginPage"/> to its default state.
        /// </summary>
        protected override void OnDisappearing()
        {
            ViewModelLocator.ResetViewModel<LoginViewModel>();
            base.OnDisappearing();
        }

        private void Login_Completed(object sender, EventArgs e)
        {
            // The e-mail entry's Next key moves input to the password.
            Password.Focus();
        }

        /// <summary>
        /// Toggles the visibility of the Password entry in plain text.
        /// </summary>
        public void ShowPassword(object sender, EventArgs e)
        {
            Password.IsPassword = !Password.IsPassword;
            // Icon follows the new state: eye while hidden, crossed eye while shown, matching the
            // XAML defaults (IsPassword True, eye.png).
            ShowPasswordImage.Source = Password.IsPassword ? "eye.png" : "eye_crossed.png";
        }
    }
}
