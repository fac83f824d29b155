/*
 * Checks whether the app's remote service can be reached, probing the health-check URL through the
 * registered internet service only when the connectivity plugin reports a connection.
 */
namespace Talsalia
{
    using System;
    using System.Threading.Tasks;
    using GalaSoft.MvvmLight.Ioc;
    using Helpers;
    using Microsoft.AppCenter.Crashes;
    using Talsalia.Service.Interface;
    using Plugin.Connectivity;
    using Xamarin.Forms;

    public partial class App
    {
        async Task<bool> IsTalsaliaReachable()
        {
            // Starts false, so being offline or hitting any exception both produce false.
            var talsaliaReachable = false;
            try
            {
                var connectivityPlugin = CrossConnectivity.Current;
                if (connectivityPlugin.IsConnected)
                {
                    var internetService = SimpleIoc.Default.GetInstance<IInternetService>();
                    // ReSharper disable once RedundantAssignment
                    talsaliaReachable = await internetService.IsRemoteReachableAsync(Settings.HealthCheckUrl);
                }
                else
                {
                    // ignored
                }
            }
            catch (Exception ex)
            {
                // The error is reported and not rethrown, so callers never see an exception.
                Crashes.TrackError(ex);
            }

            return talsaliaReachable;
        }

    }
}
