/*
 * Request body that asks for the extension prices of one reservation for several durations at
 * once, with one entry per minute count.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class ExtensionFeeMultiRequest
    {
        [JsonProperty(PropertyName = "ticket")]
        public string Ticket { get; set; }

        [JsonProperty(PropertyName = "reservationId")]
        public long ReservationId { get; set; }

        [JsonProperty(PropertyName = "extendWithMins")]
        public List<int> ExtendWithMins { get; set; }

        /// <summary>
        /// Starts the list empty so callers can add durations directly.
        /// </summary>
        public ExtensionFeeMultiRequest()
        {
            ExtendWithMins = new List<int>();
        }
    }
}
