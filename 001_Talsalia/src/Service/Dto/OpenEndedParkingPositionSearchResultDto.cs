/*
 * Maps the result of an open-ended parking position search. It holds lot and position details,
 * availability rows, licence plate and country code, an availableUntil limit, hourly price
 * estimates, pricing type, service fee, pass, payment mode, selectable cars and company. It
 * repeats every field of ParkingPositionSearchResultDto and adds more, without inheriting from it.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class OpenEndedParkingPositionSearchResultDto
    {
        /// <summary>
        /// AvailableCars and AvailabilityRows start empty; Pricing has no initializer and stays
        /// null if priceInfo is missing.
        /// </summary>
        public OpenEndedParkingPositionSearchResultDto()
        {
            this.AvailableCars = new List<CarDto>();
            AvailabilityRows = new List<AvailabilityRowDto>();
        }

        [JsonProperty(PropertyName = "parkingLotInformation")]
        public AvailableParkingLotDto ParkingLotInformation { get; set; }

        [JsonProperty(PropertyName = "parkingPositionInformation")]
        public AvailableParkingPositionDto ParkingPositionInformation { get; set; }

        [JsonProperty(PropertyName = "availabilityRows")]
        public List<AvailabilityRowDto> AvailabilityRows { get; set; }

        [JsonProperty(PropertyName = "licensePlate")]
        public string LicensePlate { get; set; }

        [JsonProperty(PropertyName = "licensePlateCountryCode")]
        public string LicensePlateCountryCode { get; set; }

        [JsonProperty(PropertyName = "availableUntil")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? AvailableUntil { get; set; }

        /// <summary>
        /// The JSON key is priceInfo; each row pairs a number of hours with an estimated price.
        /// </summary>
        [JsonProperty(PropertyName = "priceInfo")]
        public List<OpenEndedPricingRowDto> Pricing { get; set; }

        [JsonProperty(PropertyName = "pricingType")]
        public PricingType PricingType { get; set; }

        [JsonProperty(PropertyName = "serviceFee")]
        public float ServiceFee { get; set; }

        [JsonProperty(PropertyName = "passId")]
        public long? PassId { get; set; }

        [JsonProperty(PropertyName = "paymentMode")]
        public PaymentMode PaymentMode { get; set; }

        [JsonProperty(PropertyName = "availableCars")]
        public List<CarDto> AvailableCars { get; set; }

        /// <summary>
        /// Nullable: an absent or null selectedCarId leaves it null.
        /// </summary>
        [JsonProperty(PropertyName = "selectedCarId")]
        public long? SelectedCarId { get; set; }

        [JsonProperty(PropertyName = "company")]
        public CustomerCompanyDto Company { get; set; }

        /// <summary>
        /// Defaults to false when utilizationVisible is missing.
        /// </summary>
        [JsonProperty(PropertyName = "utilizationVisible")]
        public bool IsUtilizationVisible { get; set; } = false;
    }
}
