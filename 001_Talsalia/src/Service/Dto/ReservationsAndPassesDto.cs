/*
 * Groups four lists that the server sends in one answer: reservations, street parkings, charging
 * processes and passes. A key missing from the JSON leaves its list null, not empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class ReservationsAndPassesDto
    {
        [JsonProperty("reservations")]
        public List<ReservationDto> Reservations { get; set; }

        [JsonProperty("streetParkings")]
        public List<StreetParkingDetailsDto> StreetParkings { get; set; }

        [JsonProperty("chargingProcesses")]
        public List<ChargingProcessDto> ChargingProcesses { get; set; }

        [JsonProperty("passes")]
        public List<PassDto> Passes { get; set; }
    }
}
