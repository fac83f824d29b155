/*
 * Maps a parking position search result: lot and position details, availability rows, licence
 * plate, service fee and utilization visibility.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class ParkingPositionSearchResultDto
    {
        [JsonProperty(PropertyName = "parkingLotInformation")]
        public AvailableParkingLotDto ParkingLotInformation { get; set; }

        [JsonProperty(PropertyName = "parkingPositionInformation")]
        public AvailableParkingPositionDto ParkingPositionInformation { get; set; }

        /// <summary>
        /// No constructor sets this, so it stays null when availabilityRows is missing.
        /// </summary>
        [JsonProperty(PropertyName = "availabilityRows")]
        public List<AvailabilityRowDto> AvailabilityRows { get; set; }

        [JsonProperty(PropertyName = "licensePlate")]
        public string LicensePlate { get; set; }

        [JsonProperty(PropertyName = "serviceFee")]
        public float ServiceFee { get; set; }

        /// <summary>
        /// Defaults to false when utilizationVisible is missing.
        /// </summary>
        [JsonProperty(PropertyName = "utilizationVisible")]
        public bool IsUtilizationVisible { get; set; } = false;
    }
}
