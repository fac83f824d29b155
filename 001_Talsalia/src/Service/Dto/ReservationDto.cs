/*
 * Reads a reservation from JSON: ids, parking lot name and address, planned, actual and
 * cancellation times, the car's plate, type and country, total price, an optional pass id, the
 * payment mode and company. ReservationDetailsDto derives from it, so a property added here also
 * appears in detail replies.
 */
using System;
using Talsalia.Helpers;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ReservationDto
    {
        [JsonProperty("reservationId")]
        public long ReservationId { get; set; }

        [JsonProperty("parkingLotId")]
        public long ParkingLotId { get; set; }

        [JsonProperty("parkingLotName")]
        public string ParkingLotName { get; set; }

        [JsonProperty("parkingLotAddress")]
        public AddressDto ParkingLotAddress { get; set; }

        /// <summary>
        /// PlannedStart is the only non-nullable time, so a missing key leaves DateTime.MinValue;
        /// every time here passes through CustomDateTimeConverter.
        /// </summary>
        [JsonProperty("plannedStart"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime PlannedStart { get; set; }

        [JsonProperty("plannedEnd"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? PlannedEnd { get; set; }

        [JsonProperty("start"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? Start { get; set; }

        [JsonProperty("end"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? End { get; set; }
        
        [JsonProperty("cancellationDate"), JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? CancellationDate { get; set; }

        [JsonProperty("licensePlate")]
        public string LicensePlate { get; set; }

        [JsonProperty("carType")]
        public CarType CarType { get; set; }
        
        [JsonProperty("licensePlateCountryCode")]
        public string LicensePlateCountryCode { get; set; }

        [JsonProperty("totalGrossPrice")]
        public float? TotalGrossPrice { get; set; }
        
        [JsonProperty("passId")]
        public long? PassId { get; set; }

        [JsonProperty("paymentMode")]
        public PaymentMode PaymentMode { get; set; }

        [JsonProperty("company")]
        public CustomerCompanyDto Company { get; set; }
    }
}
