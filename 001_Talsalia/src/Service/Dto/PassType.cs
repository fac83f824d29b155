/*
 * Lists the pass durations, each with a localized display name resolved from TalsaliaResources
 * through DataAnnotations.
 */
using Talsalia.Resource;
using System.ComponentModel.DataAnnotations;

namespace Talsalia.Service.Dto
{
    /// <summary>
    /// Underlying values follow declaration order, from Daily at 0 through Day365 at 7, with Hour24
    /// at 5 after Monthly at 4; adding a member anywhere but the end renumbers the later ones.
    /// </summary>
    public enum PassType
    {
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PassType_Daily")]
        Daily,

        [Display(ResourceType = typeof(TalsaliaResources), Name = "PassType_Day7")]
        Day7,

        [Display(ResourceType = typeof(TalsaliaResources), Name = "PassType_Weekly")]
        Weekly,

        [Display(ResourceType = typeof(TalsaliaResources), Name = "PassType_Day30")]
        Day30,

        [Display(ResourceType = typeof(TalsaliaResources), Name = "PassType_Monthly")]
        Monthly,

        [Display(ResourceType = typeof(TalsaliaResources), Name = "PassType_Hour24")]
        Hour24,

        [Display(ResourceType = typeof(TalsaliaResources), Name = "PassType_Day90")]
        Day90,

        [Display(ResourceType = typeof(TalsaliaResources), Name = "PassType_Day365")]
        Day365,
    }
}
