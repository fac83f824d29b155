/*
 * Reservation reply adding a nullable reservation id to BaseResponseDto's fields.
 */
using Talsalia.Model;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ReservationResultDto : BaseResponseDto
    {
        [JsonProperty("reservationId")]
        public long? ReservationId { get; set; }
    }
}
