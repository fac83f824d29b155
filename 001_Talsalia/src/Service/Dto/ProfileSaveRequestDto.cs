/*
 * Request body wrapping a whole ProfileDto under the profile key, with a ticket string.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ProfileSaveRequestDto
    {
        [JsonProperty("ticket")]
        public string Ticket { get; set; }

        [JsonProperty("profile")]
        public ProfileDto Profile { get; set; }
    }
}
