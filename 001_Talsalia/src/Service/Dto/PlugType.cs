/*
 * Lists the charger plug standards, each with a display name from TalsaliaResources keyed as
 * PlugType_ plus the member name.
 */
using Talsalia.Resource;
using System.ComponentModel.DataAnnotations;

namespace Talsalia.Service.Dto
{
    /// <summary>
    /// The default value 0 is Type1, so an unset plug reads as Type1.
    /// </summary>
    public enum PlugType
    {
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PlugType_Type1")]
        Type1,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PlugType_Type2")]
        Type2,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PlugType_CCS")]
        CCS,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PlugType_CHAdeMO")]
        CHAdeMO,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PlugType_TeslaSuperCharger")]
        TeslaSuperCharger
    }
}
