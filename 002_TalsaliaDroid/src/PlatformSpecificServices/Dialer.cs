using Android.Content;
using Talsalia.Service.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(Talsalia.Droid.PlatformSpecificServices.Dialer))]
namespace Talsalia.Droid.PlatformSpecificServices
{
    /// <summary>
    /// Opens the phone's dialler with the number filled in (ACTION_DIAL needs no permission); the
    /// user still places the call.
    /// </summary>
    public class Dialer : IDialer
    {
        public bool Dial(string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return false;

            try
            {
                var intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + phoneNumber));
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
                return true;
            }
            catch (ActivityNotFoundException)
            {
                return false;
            }
        }
    }
}
