using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talsalia.Model;

namespace Talsalia.Service.Interface
{
    /// <summary>
    /// Free-text place search. The coordinate overload biases results toward a position.
    /// </summary>
    public interface IPlacesService
    {
        /// <summary>
        /// Converts address (string) to GPS coordinate
        /// </summary>
        /// <param name="address">Address string</param>
        /// <param name="language">Language string</param>
        /// <param name="ct">Cancellation token</param>
        Task<IEnumerable<PlacesAddressModel>> SearchPlaceAsync(string address, string language, CancellationToken ct);

        /// <summary>
        /// Converts address (string) to GPS coordinate
        /// </summary>
        /// <param name="address">Address string</param>
        /// <param name="language">language</param>
        /// <param name="ct">Cancellation token</param>
        Task<IEnumerable<PlacesAddressModel>> SearchPlaceAsync(string address, string language, double latitude, double longitude, CancellationToken ct);
    }
}
