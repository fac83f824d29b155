/*
 * Holds one place search result: its name, formatted address, place id and map position.
 */
using Xamarin.Forms.Maps;

namespace Talsalia.Model
{
    public class PlacesAddressModel
    {
        public string Name { get; set; }
        public string FormattedAddress { get; set; }
        public string PlaceId { get; set; }
        public Position AddressLocation { get; set; }
    }
}
