/*
 * Request body for saving a user's cars, sent with a ticket string, the selected car id, the car
 * list and the instant parking flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ProfileCarsSaveRequestDto
    {
        [JsonProperty("ticket")]
        public string Ticket { get; set; }

        [JsonProperty("currentCarId")]
        public long? CurrentCarId { get; set; }

        [JsonProperty("cars")]
        public List<CarDto> Cars { get; set; }

        [JsonProperty("instantParkingEnabled")]
        public bool IsInstantParkingEnabled { get; set; }

        public ProfileCarsSaveRequestDto() 
        {
            // Cars starts empty, so an unfilled request serializes an empty array rather than
            // null.
            Cars = new List<CarDto>();
        }
    }
}
