/*
 * Charger details from JSON: ids, plug type, power, cable flag, measurer data, price rows and
 * occupancy. The certification date goes through CustomDateTimeConverter, and the constructor
 * seeds the price list.
 */
using Talsalia.Helpers;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class ChargerInfoDto
    {
        [JsonProperty("chargerId")]
        public long ChargerId { get; set; }

        /// <summary>
        /// The JSON name chargerIdentifier maps to Identification, and midMeasurerCertifiedTo below
        /// maps to MidMeasurerCertifiedUntil.
        /// </summary>
        [JsonProperty("chargerIdentifier")]
        public string Identification { get; set; }

        [JsonProperty("positionIdentification")]
        public string PositionIdentification { get; set; }

        [JsonProperty("plugType")]
        public PlugType PlugType { get; set; }

        [JsonProperty("power")]
        public int Power { get; set; }

        [JsonProperty("cableAttached")]
        public bool IsCableAttached { get; set; }

        [JsonProperty("midMeasurerId")]
        public string MidMeasurerIdentification { get; set; }

        /// <summary>
        /// Nullable, so a charger sent without this date holds null.
        /// </summary>
        [JsonProperty("midMeasurerCertifiedTo")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? MidMeasurerCertifiedUntil { get; set; }

        [JsonProperty("pricing")]
        public List<ChargingPriceRowDto> Pricing { get; set; }

        [JsonProperty("occupied")]
        public bool Occupied { get; set; }

        public ChargerInfoDto()
        {
            // Empty list from the start, so Pricing is non-null when the JSON leaves it out.
            Pricing = new List<ChargingPriceRowDto>();
        }
    }
}
