/*
 * Charger list response that declares its own success and error fields instead of deriving from
 * BaseResponseDto, plus a service fee and the chargers.
 */
using Talsalia.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class ChargerListResultDto
    {
        [JsonProperty("success")]
        public bool IsSuccessful { get; set; }

        [JsonProperty("error")]
        public string ErrorCode { get; set; }

        [JsonProperty("serviceFee")]
        public float ServiceFee { get; set; }

        /// <summary>
        /// No constructor seeds this list, so it is null when the JSON omits chargers.
        /// </summary>
        [JsonProperty("chargers")]
        public List<ChargerInfoDto> Chargers { get; set; }
    }
}
