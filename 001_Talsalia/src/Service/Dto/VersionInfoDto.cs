/*
 * Three strings from the server: the minimum and current app versions and a store link. None of
 * them is parsed here.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class VersionInfoDto
    {
        [JsonProperty("minVersion")]
        public string MinVersion { get; set; }

        [JsonProperty("currentVersion")]
        public string CurrentVersion { get; set; }

        [JsonProperty("storeUrl")]
        public string StoreUrl { get; set; }
    }
}
