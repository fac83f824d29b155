/*
 * Maps the reply to accepting a company invitation, with the company's details under the company
 * key.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class CompanyInvitationAcceptResponseDto : BaseResponseDto
    {
        [JsonProperty(PropertyName = "company")]
        public CustomerCompanyDto Company { get; set; }
    }
}
