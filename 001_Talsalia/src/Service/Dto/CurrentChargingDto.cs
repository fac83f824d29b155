/*
 * Maps an ongoing charging process: its id and its start time, which is parsed through
 * CustomDateTimeConverter.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;

namespace Talsalia.Service.Dto
{
	public class CurrentChargingDto
	{
		[JsonProperty(PropertyName = "chargingProcessId")]
		public long ChargingProcessId { get; set; }

		[JsonProperty(PropertyName = "chargeStart")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime ChargeStart { get; set; }
    }
}
