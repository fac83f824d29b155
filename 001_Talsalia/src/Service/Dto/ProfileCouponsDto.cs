/*
 * Reads a user's coupon section: their own coupon code, how many users registered with it, their
 * coupons, the invitation coupon settings and a parkingRequired flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ProfileCouponsDto
    {
        [JsonProperty("myCouponCode")]
        public string MyCouponCode { get; set; }
        
        [JsonProperty("usersRegisteredWithMyCoupon")]
        public int UsersRegisteredWithMyCoupon { get; set; }

        [JsonProperty("myCoupons")]
        public List<CouponDto> MyCoupons { get; set; }

        [JsonProperty("invitationCouponEnabled")]
        public bool IsInvitationEnabled { get; set; }
        
        /// <summary>
        /// The three invitation numbers are plain ints, so keys missing from the reply read as 0.
        /// </summary>
        [JsonProperty("invitationCouponSuccessAmount")]
        public int InvitationSuccessAmount { get; set; }
        
        [JsonProperty("invitationCouponSuccessThreshold")]
        public int InvitationSuccessTreshold { get; set; }
        
        [JsonProperty("invitationCouponAmount")]
        public int InvitationCouponAmount { get; set; }

        [JsonProperty("parkingRequired")]
        public bool IsParkingRequired { get; set; }
    }
}
