/*
 * Maps the extension prices for several durations; Prices stays null when the key is absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class ExtensionFeeMultiResultDto : BaseResponseDto
    {
        [JsonProperty(PropertyName = "prices")]
        public List<ExtensionFeeItemDto> Prices { get; set; }
    }
}
