/*
 * Defines two pass restriction kinds, Time and Weekend, shown through localized names from
 * TalsaliaResources.
 */
using Talsalia.Resource;
using System.ComponentModel.DataAnnotations;

namespace Talsalia.Service.Dto
{
    public enum PassUsageRestriction
    {
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PassUsageRestriction_Time")]
        Time,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PassUsageRestriction_Weekend")]
        Weekend
    }
}
