/*
 * Names the reasons a charging session stopped, each with a display name looked up from
 * TalsaliaResources through DataAnnotations.
 */
using Talsalia.Resource;
using System.ComponentModel.DataAnnotations;

namespace Talsalia.Service.Dto
{
    /// <summary>
    /// Values follow declaration order, from USER_STOP at 0 to CONNECTOR_LOCK_FAILURE at 5, so new
    /// members belong at the end if the numbers are stored.
    /// </summary>
    public enum ChargingStopReasonEnum
    {
        [Display(ResourceType = typeof(TalsaliaResources), Name = "ChargingStopReasonEnum_USER_STOP")]
        USER_STOP,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "ChargingStopReasonEnum_VEHICLE_CHARGED")]
        VEHICLE_CHARGED,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "ChargingStopReasonEnum_VEHICLE_NOT_CONNECTED")]
        VEHICLE_NOT_CONNECTED,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "ChargingStopReasonEnum_CHARGER_ERROR")]
        CHARGER_ERROR,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "ChargingStopReasonEnum_UNKNOWN")]
        UNKNOWN,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "ChargingStopReasonEnum_CONNECTOR_LOCK_FAILURE")]
        CONNECTOR_LOCK_FAILURE
    }
}
