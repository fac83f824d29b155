/*
 * Builds the page from its XAML markup, then sets the localized back-button title that pages
 * navigated to from this one will show.
 */
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.ViewModel;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    public partial class BookingDetailsPage : BindableContentPage
    {
        public BookingDetailsPage()
        {
            this.InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, TalsaliaResources.BackButtonText);
        }
    }
}
