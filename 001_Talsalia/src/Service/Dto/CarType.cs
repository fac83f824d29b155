using Talsalia.Resource;
using System.ComponentModel.DataAnnotations;

namespace Talsalia.Service.Dto
{
    /// <summary>
    /// Each member shows a localized name from TalsaliaResources; a renamed member needs a matching
    /// "CarType_" resource key.
    /// </summary>
    public enum CarType
    {
        /// <summary>
        /// Member order fixes the underlying numbers, starting at CAR = 0; insert new kinds at the
        /// end.
        /// </summary>
        [Display(ResourceType = typeof(TalsaliaResources), Name = "CarType_Car")]
        CAR,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "CarType_Bus")]
        BUS,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "CarType_Motor")]
        MOTOR,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "CarType_Van")]
        VAN,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "CarType_Truck")]
        TRUCK,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "CarType_Bike")]
        BIKE
    }
}
