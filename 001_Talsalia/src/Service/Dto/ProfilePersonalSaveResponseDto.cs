/*
 * Reply to a personal data save: errors, a success flag, and phoneNumberChanged, set when the save
 * changed the phone number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ProfilePersonalSaveResponseDto
    {
        [JsonProperty("errors")]
        public List<string> Errors { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }
        
        [JsonProperty("phoneNumberChanged")]
        public bool PhoneNumberChanged { get; set; }
    }
}
