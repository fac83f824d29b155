/*
 * Holds a pass-based reservation's details as read from JSON: reservation and pass ids, the
 * parking lot's name, address and image, actual start and end, the car's plate, rating state, and
 * the pass's validity window and usage restriction.
 */
using System;
using Newtonsoft.Json;
using Talsalia.Helpers;

namespace Talsalia.Service.Dto
{
    public class PassReservationDetailsDto
    {
        [JsonProperty("reservationId")]
        public long ReservationId { get; set; }

        [JsonProperty("passId")]
        public long PassId { get; set; }

        [JsonProperty("parkingLotId")]
        public long ParkingLotId { get; set; }

        [JsonProperty("parkingLotName")]
        public string ParkingLotName { get; set; }

        [JsonProperty("parkingLotAddress")]
        public AddressDto ParkingLotAddress { get; set; }

        /// <summary>
        /// Every date here goes through CustomDateTimeConverter instead of Newtonsoft's default
        /// date handling, so the accepted text format is whatever that converter reads and writes.
        /// </summary>
        [JsonProperty("start"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? Start { get; set; }

        [JsonProperty("end"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? End { get; set; }

        [JsonProperty("licensePlate")]
        public string LicensePlate { get; set; }

        [JsonProperty("licensePlateCountryCode")]
        public string LicensePlateCountryCode { get; set; }

        [JsonProperty("parkingLotDefaultImage")]
        public string ParkingLotDefaultImageUrl { get; set; }

        [JsonProperty("ratingEnabled")]
        public bool IsRatingEnabled { get; set; }

        [JsonProperty("rating")]
        public int? RatingByDriver { get; set; }

        [JsonProperty("availableUntil"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? AvailableUntil { get; set; }

        [JsonProperty("walkOutEnabled")]
        public bool WalkOutEnabled { get; set; }

        /// <summary>
        /// ValidFrom is the only non-nullable date, so a reply without validFrom leaves it at
        /// DateTime.MinValue, while a missing validTo stays null.
        /// </summary>
        [JsonProperty("validFrom"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime ValidFrom { get; set; }

        [JsonProperty("validTo"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? ValidTo { get; set; }

        [JsonProperty("unlimitedEntrance")]
        public bool IsUnlimitedEntrance { get; set; }

        /// <summary>
        /// The restriction and both hour bounds are nullable, so absent keys read as null rather
        /// than as an enum default or 0.
        /// </summary>
        [JsonProperty("passUsageRestriction")]
        public PassUsageRestriction? PassUsageRestriction { get; set; }

        [JsonProperty("usageRestrictionFromHour")]
        public int? UsageRestrictionFromHour { get; set; }

        [JsonProperty("usageRestrictionToHour")]
        public int? UsageRestrictionToHour { get; set; }

        [JsonProperty("company")]
        public CustomerCompanyDto Company { get; set; }
    }
}
