/*
 * Phone change reply that adds only the changed flag to BaseResponseDto.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class PhoneNumberChangeResultDto : BaseResponseDto
    {
        [JsonProperty("changed")]
        public bool HasChanged { get; set; }
    }
}
