/*
 * Reply to a cars save: a success flag and a list of error strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
 
namespace Talsalia.Service.Dto
{
    public class ProfileCarsSaveResponseDto
    {
        [JsonProperty("errors")]
        public List<string> Errors { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
