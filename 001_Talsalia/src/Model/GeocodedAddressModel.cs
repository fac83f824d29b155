/*
 * Holds one address found by geocoding, split into street, number, city and zip code, with its
 * place id and map position.
 */
using Xamarin.Forms.Maps;

namespace Talsalia.Model
{
    public class GeocodedAddressModel
    {
        public string Street { get; set; }
        public string StreetNumber { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string PlaceId { get; set; }
        public Position AddressLocation { get; set; }
    }
}
