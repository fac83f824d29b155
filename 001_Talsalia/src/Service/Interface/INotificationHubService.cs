using System.Threading.Tasks;

namespace Talsalia.Service.Interface
{
    /// <summary>
    /// Push registration is tied to the app's user id, so unregister with the same id before
    /// registering a different user.
    /// </summary>
    public interface INotificationHubService
    {
        /// <summary>
        /// Registers the app to the notification hub
        /// </summary>
        /// <returns></returns>
        Task<bool> RegisterAsync(string talsaliaUserId);

        /// <summary>
        /// Unregisters the app from the notification hub
        /// </summary>
        /// <returns></returns>
        Task UnRegisterAsync(string talsaliaUserId);
    }
}
