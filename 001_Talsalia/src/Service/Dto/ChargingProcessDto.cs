/*
 * One charging process from JSON. It links a parking lot by id, name and address with the charger
 * used, and records start and end times, stop reason and total gross price.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;

namespace Talsalia.Service.Dto
{
    public class ChargingProcessDto
    {
        [JsonProperty("chargingProcessId")]
        public long ChargingProcessId { get; set; }

        [JsonProperty("parkingLotId")]
        public long ParkingLotId { get; set; }

        [JsonProperty("parkingLotName")]
        public string ParkingLotName { get; set; }

        [JsonProperty("parkingLotAddress")]
        public AddressDto ParkingLotAddress { get; set; }

        [JsonProperty("charger")]
        public ChargerInfoDto Charger { get; set; }

        [JsonProperty("chargeStart")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime ChargeStart { get; set; }

        /// <summary>
        /// Nullable, so a process whose JSON has no chargeEnd holds null here; StopReason and
        /// TotalGrossPrice are nullable in the same way.
        /// </summary>
        [JsonProperty("chargeEnd")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? ChargeEnd { get; set; }

        [JsonProperty("stopReason")]
        public ChargingStopReasonEnum? StopReason { get; set; }

        [JsonProperty("totalGrossPrice")]
        public float? TotalGrossPrice { get; set; }
    }
}
