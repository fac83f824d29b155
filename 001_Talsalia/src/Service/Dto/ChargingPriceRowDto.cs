/*
 * One price line for a charger, with title, unit and gross amount; ChargerInfoDto.Pricing holds a
 * list of these.
 */
using Talsalia.Helpers;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ChargingPriceRowDto
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("grossAmount")]
        public float GrossAmount { get; set; }
    }
}
