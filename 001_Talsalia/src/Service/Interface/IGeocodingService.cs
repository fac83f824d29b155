using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talsalia.Model;

namespace Talsalia.Service.Interface
{
    /// <summary>
    /// Address lookup in both directions. Results come back as a sequence, because one address or
    /// coordinate can match several places.
    /// </summary>
    public interface IGeocodingService
    {
        /// <summary>
        /// Converts address (string) to GPS coordinate
        /// </summary>
        /// <param name="address">Address string</param>
        /// <param name="ct">Cancellation token</param>
        Task<IEnumerable<GeocodedAddressModel>> GeocodeAsync(string address, string language, CancellationToken ct);

        /// <summary>
        /// Converts address (string) to GPS coordinate
        /// </summary>
        /// <param name="address">Address string</param>
        /// <param name="language">language</param>
        /// <param name="latitude">Center position for searching address</param>
        /// <param name="longitude">Center position for searching address</param>
        /// <param name="ct">Cancellation token</param>
        Task<IEnumerable<GeocodedAddressModel>> GeocodeAsync(string address, string language, double latitude, double longitude, CancellationToken ct);

        /// <summary>
        /// Converts GPS coordinate to list of address strings based on provided position
        /// </summary>
        /// <param name="latitude">GPS latitude</param>
        /// <param name="longitude">GPS longitude</param>
        /// <param name="language">Language for result</param>
        /// <param name="ct">Cancellation token</param>
        Task<IEnumerable<GeocodedAddressModel>> ReverseGeocodeAsync(double latitude, double longitude, string language, CancellationToken ct);
    }
}
