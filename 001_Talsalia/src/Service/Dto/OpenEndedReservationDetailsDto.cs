/*
 * Extends ReservationDto with open-ended reservation details. These are the default lot image,
 * real price, service fee, rating state, availableUntil limit, hourly price rows, pricing type,
 * free minutes, walk-out flag and position identification.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class OpenEndedReservationDetailsDto : ReservationDto
    {
        [JsonProperty(PropertyName = "parkingLotDefaultImage")]
        public string ParkingLotDefaultImageUrl { get; set; }

        /// <summary>
        /// Nullable, so a reply without a real price leaves it null, unlike ServiceFee, which is
        /// not nullable.
        /// </summary>
        [JsonProperty(PropertyName = "realPrice")]
        public float? RealPrice { get; set; }

        [JsonProperty(PropertyName = "serviceFee")]
        public float ServiceFee { get; set; }

        [JsonProperty(PropertyName = "ratingEnabled")]
        public bool IsRatingEnabled { get; set; }

        /// <summary>
        /// The JSON key is rating; the value is null when the reply has none.
        /// </summary>
        [JsonProperty(PropertyName = "rating")]
        public int? RatingByDriver { get; set; }

        [JsonProperty(PropertyName = "availableUntil")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? AvailableUntil { get; set; }

        /// <summary>
        /// Mapped from priceInfo and not initialized, so it stays null when the key is absent.
        /// </summary>
        [JsonProperty(PropertyName = "priceInfo")]
        public List<OpenEndedPricingRowDto> Pricing { get; set; }

        [JsonProperty(PropertyName = "pricingType")]
        public PricingType PricingType { get; set; }

        [JsonProperty(PropertyName = "freeMins")]
        public int FreeMins { get; set; }

        [JsonProperty(PropertyName = "walkOutEnabled")]
        public bool WalkOutEnabled { get; set; }

        [JsonProperty(PropertyName = "positionIdentification")]
        public string PositionIdentification { get; set; }
    }
}
