using Xamarin.Forms.Xaml;

using Talsalia.ViewModel;
using Talsalia.Core.DependencyService;

using Talsalia.Core.Extensions;
using Talsalia.Core.Services;
using Talsalia.Core.Services.MyBookings;
using Talsalia.Data.Models;
using Talsalia.View.Controls;
using Plugin.DeviceInfo;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Talsalia.Core;
using Talsalia.Core.Helper;
using Xamarin.Forms;
using Talsalia.ViewModel.MyBookingsPageViewModels;
using Analytics = Microsoft.AppCenter.Analytics.Analytics;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyBookingsPage : BindableContentPage
    {
    }
}
