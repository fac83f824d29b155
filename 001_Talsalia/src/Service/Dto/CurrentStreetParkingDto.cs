/*
 * Maps an ongoing street parking session: its id and its start time, read through
 * CustomDateTimeConverter.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;

namespace Talsalia.Service.Dto
{
    public class CurrentStreetParkingDto
    {
        [JsonProperty(PropertyName = "streetParkingId")]
        public long StreetParkingId { get; set; }

        [JsonProperty(PropertyName = "start")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime Start { get; set; }
    }
}
