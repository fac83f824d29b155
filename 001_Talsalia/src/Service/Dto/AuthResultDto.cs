/*
 * Authentication result read from JSON: the user, an error code string, a ticket and an access
 * token, each mapped by its Json.NET property name.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class AuthResultDto
    {
        [JsonProperty("user")]
        public TalsaliaUserDto User { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("ticket")]
        public string Ticket { get; set; }

        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }
}
