/*
 * One street parking session as the server sends it. The three dates go through
 * CustomDateTimeConverter and are nullable, as is the gross price, so an absent key leaves them
 * null. The four flags are plain bool and read as false when their keys are missing. The zone
 * profile and the discount are nested objects that stay null when the answer omits them.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;

namespace Talsalia.Service.Dto
{
    public class StreetParkingDetailsDto
    {
        [JsonProperty("streetParkingId")]
        public long StreetParkingId { get; set; }

        [JsonProperty("start")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? Start { get; set; }

        [JsonProperty("end")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? End { get; set; }

        [JsonProperty("totalGrossPrice")]
        public float? TotalGrossPrice { get; set; }

        [JsonProperty("isRunning")]
        public bool IsRunning { get; set; }

        [JsonProperty("isStoppable")]
        public bool IsStoppable { get; set; }

        [JsonProperty("isAutomaticRenewal")]
        public bool IsAutomaticRenewal { get; set; }

        [JsonProperty("isAutomaticRenewalNextDay")]
        public bool IsAutomaticRenewalNextDay { get; set; }

        [JsonProperty("ongoingNotificationDate")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? OngoingNotificationDate { get; set; }

        [JsonProperty("zoneProfile")]
        public StreetParkingZoneProfileDto ZoneProfile { get; set; }

        [JsonProperty("discount")]
        public StreetParkingDiscountDto Discount { get; set; }
    }
}
