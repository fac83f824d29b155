/*
 * Parking lot entry from a search result, read with Json.NET. It holds address, capacity, prices,
 * rating, images, promo text, feature flags, chargers and the list of offered services. Two
 * computed properties scan that service list for known TalsaliaServices ids. The constructor seeds
 * both lists, so a response that leaves them out still gives empty lists; the null checks in the
 * computed properties still cover a list set to null.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class AvailableParkingLotDto
    {
        [JsonProperty("id")]
        public long ParkingLotId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        public AddressDto Address { get; set; }

        [JsonProperty("openPositions")]
        public long OpenPositions { get; set; }

        [JsonProperty("totalPositions")]
        public long TotalPositions { get; set; }

        /// <summary>
        /// Nullable, so it stays null when the JSON omits it or sends null, unlike LowestPrice,
        /// which is 0 when the field is absent.
        /// </summary>
        [JsonProperty("estimatedPrice")]
        public float? EstimatedPrice { get; set; }

        /// <summary>
        /// The JSON name lowestHourlyPrice maps onto LowestPrice, so renaming the property leaves
        /// the wire name unchanged.
        /// </summary>
        [JsonProperty("lowestHourlyPrice")]
        public float LowestPrice { get; set; }

        [JsonProperty("rating")]
        public float Rating { get; set; }

        [JsonProperty("defaultImage")]
        public string DefaultImageUrl { get; set; }

        [JsonProperty("availableServices")]
        public List<AvailableService> AvailableServices { get; set; }

        [JsonProperty("type")]
        public string TypeName { get; set; }

        [JsonProperty("freeMins")]
        public int FreeMins { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("logoImage")]
        public string LogoImageUrl { get; set; }

        [JsonProperty("promoText")]
        public string PromoText { get; set; }

        [JsonProperty("promoLink")]
        public string PromoLink { get; set; }

        /// <summary>
        /// The JSON names drop the "Is" prefix used by these boolean properties, for example
        /// gateAvailable maps to IsGateAvailable.
        /// </summary>
        [JsonProperty("gateAvailable")]
        public bool IsGateAvailable { get; set; }

        [JsonProperty("chargerIntegrationAvailable")]
        public bool IsChargerIntegrationAvailable { get; set; }

        [JsonProperty("bikeIntegrationAvailable")]
        public bool IsBikeIntegrationAvailable { get; set; }

        [JsonProperty("passesAvailable")]
        public bool IsPassesAvailable { get; set; }

        [JsonProperty("onlyWithPass")]
        public bool IsOnlyWithPass { get; set; }

        [JsonProperty("chargers")]
        public List<ParkingLotChargerInfoDto> Chargers { get; set; }

        /// <summary>
        /// True when any available service is the electric charger. False when the list is null or empty.
        /// </summary>
        public bool HasElectricCharger =>
            AvailableServices != null && AvailableServices.Any(s => s.ServiceId == TalsaliaServices.ELECTRIC_CHARGER);

        /// <summary>
        /// Same test as above, with instant parking.
        /// </summary>
        public bool HasInstantParking =>
            AvailableServices != null && AvailableServices.Any(s => s.ServiceId == TalsaliaServices.INSTANT_PARKING);

        [JsonProperty("ratingEnabled")]
        public bool IsRatingEnabled { get; set; }

        public AvailableParkingLotDto()
        {
            // Both lists start empty, so a response without availableServices or chargers still
            // yields non-null lists for HasElectricCharger, HasInstantParking and callers.
            AvailableServices = new List<AvailableService>();
            Chargers = new List<ParkingLotChargerInfoDto>();
        }
    }
}
