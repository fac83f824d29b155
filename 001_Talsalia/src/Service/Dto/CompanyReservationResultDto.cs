/*
 * Maps the result of a company reservation; the id is nullable, so a reply without one gives null
 * rather than zero.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class CompanyReservationResultDto : BaseResponseDto
    {
        [JsonProperty(PropertyName = "reservationId")]
        public long? ReservationId { get; set; }

        [JsonProperty(PropertyName = "parkingPositionIdentification")]
        public string ParkingPositionIdentification { get; set; }
    }
}
