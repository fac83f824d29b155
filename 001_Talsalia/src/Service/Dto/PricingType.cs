/*
 * Lists the pricing periods, each member mapped to a display name in TalsaliaResources.
 */
using Talsalia.Resource;
using System.ComponentModel.DataAnnotations;

namespace Talsalia.Service.Dto
{
    /// <summary>
    /// Values run from Minute at 0 to DailyDynamic at 4 in declaration order; the trailing comma
    /// lets a new member be appended at the end.
    /// </summary>
    public enum PricingType
    {
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PricingType_Minute")]
        Minute,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PricingType_HalfHour")]
        HalfHour,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PricingType_Hour")]
        Hour,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PricingType_Daily")]
        Daily,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PricingType_DailyDynamic")]
        DailyDynamic,
    }
}
