/*
 * Maps a customer company as other DTOs here embed it: its id and name, plus a support email and a
 * support phone, both kept as plain strings.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class CustomerCompanyDto
    {
        [JsonProperty(PropertyName = "customerCompanyId")]
        public long CustomerCompanyId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "supportEmail")]
        public string SupportEmail { get; set; }

        [JsonProperty(PropertyName = "supportPhone")]
        public string SupportPhone { get; set; }
    }
}
