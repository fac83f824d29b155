/*
 * Earliest and latest allowed booking times, both parsed from JSON by CustomDateTimeConverter
 * rather than by Json.NET's default date handling.
 */
using System;
using Newtonsoft.Json;
using Talsalia.Helpers;

namespace Talsalia.Service.Dto
{
    public class BookingTimeRestrictionDto
    {
        [JsonProperty("earliestPossibleBookingDateTime")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime EarliestPossibleBookingDateTime { get; set; }

        [JsonProperty("latestPossibleBookingDateTime")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime LatestPossibleBookingDateTime { get; set; }
    }
}
