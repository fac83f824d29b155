/*
 * Maps a place search response: a list of PlacesCandidate entries and a status that is kept as a
 * raw string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class GooglePlacesResult
    {
        [JsonProperty(PropertyName = "candidates")]
        public List<PlacesCandidate> Candidates { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
    }
}
