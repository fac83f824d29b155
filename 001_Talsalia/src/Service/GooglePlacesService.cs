/*
 * Turns a free-text address into Google place candidates, with or without a preference for a
 * position. Both public overloads hand off to FindAsync. FindAsync adds the bias parameter only
 * when a bias is given, sends one GET through the shared static HttpClient and maps each candidate
 * with its ToAddressModel. The overloads differ only in whether they build a bias string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;

namespace Talsalia.Service
{
    /// <summary>
    /// Client for the Google "Find Place from Text" web API
    /// ("maps/api/place/findplacefromtext/json") under Settings.GoogleMapsApiUrl, keyed with
    /// Settings.GoogleMapsWebApiKey. It asks for the fields PlacesCandidate reads. Missing
    /// candidates give an empty result; an HTTP error status throws HttpRequestException.
    /// </summary>
    public class GooglePlacesService : IPlacesService
    {
        /// <summary>
        /// Radius, in meters, of the circle a biased search prefers.
        /// </summary>
        private const int BiasRadiusMeters = 20000;

        /// <summary>
        /// One client serves every instance, so calls reuse its connections. Its timeout comes from
        /// Settings.DefaultHttpTimeoutSeconds, and a request that hits it ends in a
        /// TaskCanceledException.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromSeconds(Settings.DefaultHttpTimeoutSeconds)
        };

        private readonly Uri _baseUri = new Uri(Settings.GoogleMapsApiUrl);
        /// <summary>
        /// Formats the bias coordinates with a dot as decimal separator whatever the device
        /// culture, so 47.5 never turns into "47,5".
        /// </summary>
        private readonly CultureInfo _en = new CultureInfo("en");

        public Task<IEnumerable<PlacesAddressModel>> SearchPlaceAsync(string address, string language, CancellationToken ct)
        {
            return FindAsync(address, language, null, ct);
        }

        public Task<IEnumerable<PlacesAddressModel>> SearchPlaceAsync(string address, string language, double latitude, double longitude, CancellationToken ct)
        {
            var bias = string.Format(_en, "circle:{0}@{1},{2}", BiasRadiusMeters, latitude, longitude);
            return FindAsync(address, language, bias, ct);
        }

        private async Task<IEnumerable<PlacesAddressModel>> FindAsync(string address, string language, string locationBias, CancellationToken ct)
        {
            // The address is escaped, and a null address becomes an empty input. The field list is
            // fixed and asks for exactly what the candidates are mapped from.
            var query = $"input={Uri.EscapeDataString(address ?? string.Empty)}&inputtype=textquery"
                + "&fields=formatted_address,geometry,name,place_id"
                + $"&language={language}";
            // The unbiased overload passes null, so the parameter is left out entirely rather than
            // sent empty.
            if (locationBias != null)
            {
                // The bias is escaped because it contains ':', '@' and ','.
                query += $"&locationbias={Uri.EscapeDataString(locationBias)}";
            }
            var requestUri = new Uri(_baseUri, $"maps/api/place/findplacefromtext/json?{query}&key={Uri.EscapeDataString(Settings.GoogleMapsWebApiKey)}");

            // The using block disposes the response even when the status check below throws.
            using (var response = await _httpClient.GetAsync(requestUri, ct))
            {
                response.EnsureSuccessStatusCode();
                var result = JsonConvert.DeserializeObject<GooglePlacesResult>(await response.Content.ReadAsStringAsync());

                // A null body or an answer without a "candidates" key gives an empty list. The
                // answer's "status" field is not consulted here.
                if (result?.Candidates == null)
                {
                    return new List<PlacesAddressModel>();
                }

                // ToList runs the mapping now, so the caller receives a finished list rather than
                // a deferred query.
                return result.Candidates.Select(c => c.ToAddressModel()).ToList();
            }
        }
    }
}
