using Talsalia.Service.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(Talsalia.Droid.PlatformSpecificServices.CloseApplicationService))]
namespace Talsalia.Droid.PlatformSpecificServices
{
    /// <summary>
    /// Finishes every activity of the app's task, which closes the app.
    /// </summary>
    public class CloseApplicationService : ICloseApplication
    {
        public void CloseApplication()
        {
            Xamarin.Essentials.Platform.CurrentActivity?.FinishAffinity();
        }
    }
}
