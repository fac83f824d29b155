/*
 * Maps one place candidate from a JSON reply that uses snake_case keys such as formatted_address
 * and place_id, and turns it into the app's PlacesAddressModel.
 */
using Talsalia.Model;
using Newtonsoft.Json;
using Xamarin.Forms.Maps;

namespace Talsalia.Service.Dto
{
    public class PlacesCandidate
    {
        [JsonProperty("formatted_address")]
        public string FormattedAddress { get; set; }
        [JsonProperty("geometry")]
        public Geometry Geometry { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

        public PlacesAddressModel ToAddressModel()
        {
            // Builds a Xamarin.Forms.Maps Position from Geometry.Location, so Geometry and its
            // Location must both be set before this is called.
            return new PlacesAddressModel()
            {
                AddressLocation = new Position(Geometry.Location.Latitude, Geometry.Location.Longitude),
                FormattedAddress = FormattedAddress,
                Name = Name,
                PlaceId = PlaceId
            };
        }
    }
}
