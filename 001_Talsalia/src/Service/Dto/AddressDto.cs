/*
 * Postal address with optional coordinates, mapped to and from JSON by the Json.NET property names
 * on each member.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class AddressDto
    {
        [JsonProperty("addressId")]
        public long AddressId { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Nullable, so an address sent without a position holds null instead of 0, which would be
        /// a real latitude.
        /// </summary>
        [JsonProperty("geoLat")]
        public double? GeoLat { get; set; }

        [JsonProperty("geoLng")]
        public double? GeoLng { get; set; }

        [JsonProperty("houseNumber")]
        public string HouseNumber { get; set; }

        [JsonProperty("streetName")]
        public string StreetName { get; set; }

        [JsonProperty("zipCode")]
        public string ZipCode { get; set; }

        [JsonProperty("countryCode")]
        public string CountryCode { get; set; }
    }
}
