/*
 * Maps the current reservation: its id, planned start and end, actual start and end, cancellation
 * date, optional pass and car type. All dates are parsed through CustomDateTimeConverter.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;

namespace Talsalia.Service.Dto
{
	public class CurrentReservationDto
	{
		[JsonProperty(PropertyName = "reservationId")]
		public long ReservationId { get; set; }

        [JsonProperty(PropertyName = "plannedStart")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime PlannedStart { get; set; }

        /// <summary>
        /// Only PlannedStart is non-nullable; the planned end, actual start, actual end and
        /// cancellation date may each be null.
        /// </summary>
        [JsonProperty(PropertyName = "plannedEnd")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? PlannedEnd { get; set; }

        [JsonProperty(PropertyName = "start")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? Start { get; set; }

        [JsonProperty(PropertyName = "end")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? End { get; set; }

        [JsonProperty(PropertyName = "cancellationDate")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? CancellationDate { get; set; }

        /// <summary>
        /// Null when the reply carries no passId.
        /// </summary>
        [JsonProperty(PropertyName = "passId")]
        public long? PassId { get; set; }

        [JsonProperty(PropertyName = "carType")]
        public CarType CarType { get; set; }
    }
}
