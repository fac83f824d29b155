/*
 * Shows a message as a long Android toast on the application context, as the Xamarin.Forms
 * dependency for IToastService; call it on the main thread.
 */
using Android.Widget;
using Talsalia.Service.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(Talsalia.Droid.PlatformSpecificServices.ToastService))]
namespace Talsalia.Droid.PlatformSpecificServices
{
    public class ToastService : IToastService
    {
        public void Show(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }
    }
}
