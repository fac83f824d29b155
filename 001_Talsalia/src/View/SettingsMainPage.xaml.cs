/*
 * Settings page that sets a localized back-button title and routes the hardware back button to the
 * app's exit confirmation instead of normal navigation.
 */
using System;
using Talsalia.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsMainPage : BindableContentPage
    {
        public SettingsMainPage()
        {
            InitializeComponent();
            // The title shows on the back button of pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }

        void MenuItem_Tapped(object sender, System.EventArgs e)
        {
        }

        protected override bool OnBackButtonPressed()
        {
            App.ConfirmExit();
            // Returning true marks the press as handled, so the default pop does not run.
            return true;
        }
    }
}
