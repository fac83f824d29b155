/*
 * Maps the reply to starting parking. It holds the reservation id and the position's
 * identification, image, floor and description. It also has flags for identification visibility,
 * async handling, whether parking started and a custom entry message, plus gate identifications
 * and a company support phone.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class ParkingStartResultDto : BaseResponseDto
    {
        [JsonProperty(PropertyName = "reservationId")]
        public long ReservationId { get; set; }

        [JsonProperty(PropertyName = "positionIdentification")]
        public string PositionIdentification { get; set; }

        [JsonProperty(PropertyName = "positionImageUrl")]
        public string PositionImageUrl { get; set; }

        /// <summary>
        /// Nullable, so a reply without a floor gives null rather than zero.
        /// </summary>
        [JsonProperty(PropertyName = "positionFloor")]
        public int? PositionFloor { get; set; }

        [JsonProperty(PropertyName = "positionDescription")]
        public string PositionDescription { get; set; }

        [JsonProperty(PropertyName = "identificationVisible")]
        public bool IsIdentificationVisible { get; set; }

        [JsonProperty(PropertyName = "async")]
        public bool IsAsync { get; set; }

        [JsonProperty(PropertyName = "started")]
        public bool IsStarted { get; set; }

        /// <summary>
        /// The customEntryMessage key is read as a bool, not as message text.
        /// </summary>
        [JsonProperty(PropertyName = "customEntryMessage")]
        public bool HasCustomEntryMessage { get; set; }

        [JsonProperty(PropertyName = "gateIdentifications")]
        public List<string> GateIdentifications { get; set; }

        [JsonProperty(PropertyName = "companyCustomerSupportPhone")]
        public string CompanyCustomerSupportPhone { get; set; }

        /// <summary>
        /// Starts the gate list empty for replies that omit it.
        /// </summary>
        public ParkingStartResultDto()
        {
            GateIdentifications = new List<string>();
        }
    }
}
