/*
 * Builds the street parking details page by loading its compiled XAML layout in the parameterless
 * constructor.
 */
using Talsalia.DataStore.Abstractions;
using Talsalia.Model;
using Talsalia.Utilities;
using Plugin.Connectivity;
using Plugin.ExternalMaps;
using Plugin.Share;
using TK.CustomMap;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StreetParkingDetailsPage : BindableContentPage
    {
        public StreetParkingDetailsPage()
        {
            // InitializeComponent creates the XAML-declared elements and assigns their named
            // fields, so it must run before any of them is used.
            InitializeComponent();
        }
    }
}
