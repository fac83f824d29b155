/*
 * Pass purchase result: an optional pass id, an error code, and the asyncPayment flag mapped to
 * IsAsyncPayment.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class BuyPassResultDto
    {
        [JsonProperty("passId")]
        public long? PassId { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("asyncPayment")]
        public bool IsAsyncPayment { get; set; }
    }
}
