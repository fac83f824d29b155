/*
 * Extends ReservationDto with one reservation's detail fields: image, estimated and real price,
 * alert minutes, rating state, service fee, position identification and walk-out flag. One JSON
 * object fills inherited and new properties together.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ReservationDetailsDto : ReservationDto
    {
        [JsonProperty("parkingLotDefaultImage")]
        public string ParkingLotDefaultImageUrl { get; set; }

        [JsonProperty("estimatedPrice")]
        public float? EstimatedPrice { get; set; }

        [JsonProperty("realPrice")]
        public float? RealPrice { get; set; }
        
        [JsonProperty("alertBeforeMin")]
        public int? AlertBeforeMins { get; set; }

        [JsonProperty("ratingEnabled")]
        public bool IsRatingEnabled { get; set; }

        [JsonProperty("rating")]
        public int? RatingByDriver { get; set; }

        /// <summary>
        /// Unlike the prices, ServiceFee is not nullable and reads as 0 when absent.
        /// </summary>
        [JsonProperty("serviceFee")]
        public float ServiceFee { get; set; }

        [JsonProperty("parkingPositionIdentification")]
        public string ParkingPositionIdentification { get; set; }

        [JsonProperty("walkOutEnabled")]
        public bool WalkOutEnabled { get; set; }
    }
}
