/*
 * Maps a gate-opening reply: the reservation id and the gate identifications.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class OpenGateResultDto : BaseResponseDto
    {
        [JsonProperty(PropertyName = "reservationId")]
        public long ReservationId { get; set; }

        [JsonProperty(PropertyName = "gateIdentifications")]
        public List<string> GateIdentifications { get; set; }

        /// <summary>
        /// Starts empty so a reply without gateIdentifications still gives a non-null list.
        /// </summary>
        public OpenGateResultDto()
        {
            GateIdentifications = new List<string>();
        }
    }
}
