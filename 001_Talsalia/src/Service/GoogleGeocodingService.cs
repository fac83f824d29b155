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
using Talsalia.Service.Interface;
using Xamarin.Forms.Maps;

namespace Talsalia.Service
{
    /// <summary>
    /// Client for the Google Geocoding web API ("maps/api/geocode/json") under
    /// Settings.GoogleMapsApiUrl, keyed with Settings.GoogleMapsWebApiKey. Any status other than
    /// "OK" (no match, a refused key) gives an empty result; an HTTP error status throws
    /// HttpRequestException.
    /// </summary>
    public class GoogleGeocodingService : IGeocodingService
    {
        /// <summary>
        /// Half the side, in degrees, of the box a biased search prefers (about 20 km).
        /// </summary>
        private const double BiasBoxDegrees = 0.2;

        private static readonly HttpClient _httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromSeconds(Settings.DefaultHttpTimeoutSeconds)
        };

        private readonly Uri _baseUri = new Uri(Settings.GoogleMapsApiUrl);
        private readonly CultureInfo _en = new CultureInfo("en");

        public Task<IEnumerable<GeocodedAddressModel>> GeocodeAsync(string address, string language, CancellationToken ct)
        {
            return GetAsync($"address={Uri.EscapeDataString(address ?? string.Empty)}&language={language}", ct);
        }

        /// <summary>
        /// The position biases the result through "bounds": matches inside the box come first.
        /// </summary>
        public Task<IEnumerable<GeocodedAddressModel>> GeocodeAsync(string address, string language, double latitude, double longitude, CancellationToken ct)
        {
            var bounds = string.Format(_en, "{0},{1}|{2},{3}",
                latitude - BiasBoxDegrees, longitude - BiasBoxDegrees, latitude + BiasBoxDegrees, longitude + BiasBoxDegrees);
            return GetAsync($"address={Uri.EscapeDataString(address ?? string.Empty)}&bounds={Uri.EscapeDataString(bounds)}&language={language}", ct);
        }

        public Task<IEnumerable<GeocodedAddressModel>> ReverseGeocodeAsync(double latitude, double longitude, string language, CancellationToken ct)
        {
            return GetAsync($"latlng={latitude.ToString(_en)},{longitude.ToString(_en)}&language={language}", ct);
        }

        private async Task<IEnumerable<GeocodedAddressModel>> GetAsync(string query, CancellationToken ct)
        {
            var requestUri = new Uri(_baseUri, $"maps/api/geocode/json?{query}&key={Uri.EscapeDataString(Settings.GoogleMapsWebApiKey)}");

            using (var response = await _httpClient.GetAsync(requestUri, ct))
            {
                response.EnsureSuccessStatusCode();
                var result = JsonConvert.DeserializeObject<GeocodingResponse>(await response.Content.ReadAsStringAsync());

                if (result?.Status != "OK" || result.Results == null)
                {
                    return new List<GeocodedAddressModel>();
                }

                return result.Results.Select(r => new GeocodedAddressModel
                {
                    Street = r.Component("route"),
                    StreetNumber = r.Component("street_number"),
                    ZipCode = r.Component("postal_code"),
                    City = r.Component("locality"),
                    PlaceId = r.PlaceId,
                    AddressLocation = new Position(r.Geometry.Location.Latitude, r.Geometry.Location.Longitude)
                }).ToList();
            }
        }

        /// <summary>
        /// The great-circle distance between two points in kilometres (haversine formula on a
        /// sphere of the Earth's mean radius, 6371 km).
        /// </summary>
        public static double GetDistance(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            const double earthRadiusKm = 6371.0;
            double dLat = (latitude2 - latitude1) * Math.PI / 180.0;
            double dLng = (longitude2 - longitude1) * Math.PI / 180.0;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(latitude1 * Math.PI / 180.0) * Math.Cos(latitude2 * Math.PI / 180.0) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return earthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>
        /// The part of the geocoding answer that is read; its keys are snake_case.
        /// </summary>
        private class GeocodingResponse
        {
            [JsonProperty("results")]
            public List<GeocodingResult> Results { get; set; }

            [JsonProperty("status")]
            public string Status { get; set; }
        }

        private class GeocodingResult
        {
            [JsonProperty("address_components")]
            public List<AddressComponent> AddressComponents { get; set; }

            [JsonProperty("geometry")]
            public Dto.Geometry Geometry { get; set; }

            [JsonProperty("place_id")]
            public string PlaceId { get; set; }

            /// <summary>
            /// The long name of the first component of the given type, or null.
            /// </summary>
            public string Component(string type)
            {
                return AddressComponents?.FirstOrDefault(c => c.Types != null && c.Types.Contains(type))?.LongName;
            }
        }

        private class AddressComponent
        {
            [JsonProperty("long_name")]
            public string LongName { get; set; }

            [JsonProperty("types")]
            public List<string> Types { get; set; }
        }
    }
}
