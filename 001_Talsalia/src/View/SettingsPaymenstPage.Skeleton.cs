// SKELETON: stands in for SettingsPaymenstPage.xaml and .xaml.cs until it comes into the build; delete this file then.
using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class SettingsPaymentsPage : ContentPage
    {
        public SettingsPaymentsPage()
        {
        }
    }
}
