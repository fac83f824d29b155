/*
 * Reads the cars part of a profile: the user id under the registeredUserId key, the nullable id of
 * the selected car, the instant parking flag and the car list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ProfileCarsDto
    {
        [JsonProperty("registeredUserId")]
        public string UserId { get; set; }

        [JsonProperty("currentCarId")]
        public long? CurrentCarId { get; set; }

        [JsonProperty("instantParkingEnabled")]
        public bool IsInstantParkingEnabled { get; set; }

        [JsonProperty("cars")]
        public List<CarDto> Cars { get; set; }
    }
}
