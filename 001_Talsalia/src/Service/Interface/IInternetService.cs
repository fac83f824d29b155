using System.Threading.Tasks;

namespace Talsalia.Service.Interface
{
    /// <summary>
    /// Reachability check against a given remote address, not just a check that the device has a
    /// network.
    /// </summary>
    public interface IInternetService
    {
        /// <summary>
        /// Checks if internet is reachable on the device
        /// </summary>
        /// <param name="uri"></param>
        Task<bool> IsRemoteReachableAsync(string uri);
    }
}
