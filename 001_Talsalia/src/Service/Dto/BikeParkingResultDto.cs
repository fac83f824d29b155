/*
 * Base response plus a reservation id, which is null when the JSON has none.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class BikeParkingResultDto : BaseResponseDto
    {
        [JsonProperty("reservationId")]
        public long? ReservationId { get; set; }
    }
}
