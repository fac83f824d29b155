/*
 * The rules of one street parking zone: code and name, operating window, tariff, service fee,
 * minimum and maximum billing cost and length, maximum parking length and a fix-ticket flag. Every
 * value except the code, the name and the flag is nullable, so an unsent value reads as null
 * rather than zero. The two operation times go through CustomDateTimeConverter, and the flag reads
 * as false when its key is missing.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;

namespace Talsalia.Service.Dto
{
    public class StreetParkingZoneProfileDto
    {
        [JsonProperty("zoneCode")]
        public string ZoneCode { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("operationStart")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? OperationStart { get; set; }

        [JsonProperty("operationEnd")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? OperationEnd { get; set; }

        [JsonProperty("tarif")]
        public double? Tarif { get; set; }

        [JsonProperty("serviceFee")]
        public float? ServiceFee { get; set; }

        [JsonProperty("minimumCost")]
        public double? MinimumCost { get; set; }

        [JsonProperty("minimumLength")]
        public int? MinimumLength { get; set; }

        [JsonProperty("maxBillingCost")]
        public double? MaxBillingCost { get; set; }

        [JsonProperty("maxBillingLength")]
        public int? MaxBillingLength { get; set; }

        [JsonProperty("maxParkingLength")]
        public int? MaxParkingLength { get; set; }

        [JsonProperty("isFixTicketZone")]
        public bool IsFixTicketZone { get; set; }
    }
}
