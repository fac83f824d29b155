/*
 * Json.NET request body pairing a ticket string with the list of terms-of-use types being
 * accepted.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class AcceptTermsRequestDto
    {
        [JsonProperty("ticket")]
        public string Ticket { get; set; }

        [JsonProperty("types")]
        public List<TermsOfUseType> Types { get; set; }

        public AcceptTermsRequestDto()
        {
            // Starts empty, so callers can add types without a null check.
            Types = new List<TermsOfUseType>();
        }
    }
}
