/*
 * Maps the reply to ending parking: the reservation id, the gate identifications, an async flag
 * and a company support phone.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class ParkingEndResultDto : BaseResponseDto
    {
        [JsonProperty(PropertyName = "reservationId")]
        public long ReservationId { get; set; }

        [JsonProperty(PropertyName = "gateIdentifications")]
        public List<string> GateIdentifications { get; set; }

        [JsonProperty(PropertyName = "async")]
        public bool IsAsync { get; set; }

        [JsonProperty(PropertyName = "companyCustomerSupportPhone")]
        public string CompanyCustomerSupportPhone { get; set; }

        /// <summary>
        /// Starts the gate list empty so a reply that omits it still yields a non-null list.
        /// </summary>
        public ParkingEndResultDto()
        {
            GateIdentifications = new List<string>();
        }
    }
}
