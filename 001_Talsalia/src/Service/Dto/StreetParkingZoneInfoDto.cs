/*
 * Zone details for the user: the zone profile, a startable flag that is false when its key is
 * absent, the list of cars on offer plus a single car, the company and the PaymentMode value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class StreetParkingZoneInfoDto
    {
        [JsonProperty("zoneProfile")]
        public StreetParkingZoneProfileDto ZoneProfile { get; set; }

        [JsonProperty("isStartable")]
        public bool IsStartable { get; set; }

        [JsonProperty("availableCars")]
        public List<CarDto> AvailableCars { get; set; }

        [JsonProperty("car")]
        public CarDto Car { get; set; }

        [JsonProperty("company")]
        public CustomerCompanyDto Company { get; set; }

        [JsonProperty("paymentMode")]
        public PaymentMode PaymentMode { get; set; }
    }
}
