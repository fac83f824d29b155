/*
 * Abstract base that adds the JSON success and error fields to every response type derived from
 * it.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public abstract class BaseResponseDto
    {
        [JsonProperty("success")]
        public bool IsSuccessful { get; set; }

        [JsonProperty("error")]
        public string ErrorCode { get; set; }
    }
}
