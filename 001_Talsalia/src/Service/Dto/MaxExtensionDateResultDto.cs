/*
 * Maps an optional estimated price and an optional extendableUntil date, which is read through
 * CustomDateTimeConverter.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;

namespace Talsalia.Service.Dto
{
    public class MaxExtensionDateResultDto : BaseResponseDto
    {
        [JsonProperty(PropertyName = "estimatedPrice")]
        public float? EstimatedPrice { get; set; }

        [JsonProperty(PropertyName = "extendableUntil")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? ExtendableUntil { get; set; }
    }
}
