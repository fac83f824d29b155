/*
 * Carries the JSON reply to a gate-open request made with a pass. On top of BaseResponseDto it
 * adds the reservation id, the position's identification, image, floor and description, several
 * flags, the gate identifications and a support phone. Newtonsoft.Json binds each property by its
 * JsonProperty string, so that string defines the wire name, not the C# name.
 */
using System.Collections.Generic;
using Talsalia.Model;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class PassOpenGateResultDto : BaseResponseDto
    {
        [JsonProperty("reservationId")]
        public long? ReservationId { get; set; }

        [JsonProperty("positionIdentification")]
        public string PositionIdentification { get; set; }

        [JsonProperty("positionImageUrl")]
        public string PositionImageUrl { get; set; }

        [JsonProperty("positionFloor")]
        public int? PositionFloor { get; set; }

        [JsonProperty("positionDescription")]
        public string PositionDescription { get; set; }

        [JsonProperty("identificationVisible")]
        public bool IsIdentificationVisible { get; set; }

        [JsonProperty("newReservation")]
        public bool IsNewReservation { get; set; }

        [JsonProperty("async")]
        public bool IsAsync { get; set; }

        [JsonProperty("started")]
        public bool IsStarted { get; set; }

        [JsonProperty("customEntryMessage")]
        public bool HasCustomEntryMessage { get; set; }

        [JsonProperty("gateIdentifications")]
        public List<string> GateIdentifications { get; set; }

        [JsonProperty("companyCustomerSupportPhone")]
        public string CompanyCustomerSupportPhone { get; set; }

        public PassOpenGateResultDto()
        {
            // GateIdentifications starts as an empty list, so callers can iterate it without a
            // null check when the reply leaves the key out.
            GateIdentifications = new List<string>();
        }
    }
}
