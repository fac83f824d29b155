/*
 * Reply to a registration: ticket and user id, errors, a single coupon, an invitation coupon, a
 * coupon list and an access token. Any key the reply leaves out stays null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class RegistrationResponseDto
    {
        [JsonProperty("ticket")]
        public string Ticket { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("errors")]
        public List<string> Errors { get; set; }

        [JsonProperty("coupon")]
        public CouponDto Coupon { get; set; }
        
        [JsonProperty("invitationCoupon")]
        public CouponDto InvitationCoupon { get; set; }

        [JsonProperty("coupons")]
        public List<CouponDto> Coupons { get; set; }

        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }
}
