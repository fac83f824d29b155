/*
 * Lists the invoiceable kinds, each member showing a localized name from TalsaliaResources.
 */
using Talsalia.Resource;
using System.ComponentModel.DataAnnotations;

namespace Talsalia.Service.Dto
{
    public enum InvoiceableType
    {
        /// <summary>
        /// Each Name must match a TalsaliaResources property, or the DataAnnotations display lookup
        /// fails.
        /// </summary>
        [Display(ResourceType = typeof(TalsaliaResources), Name = "InvoiceableType_Parking")]
        Parking,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "InvoiceableType_Charging")]
        Charging,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "InvoiceableType_StreetParking")]
        StreetParking,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "InvoiceableType_Pass")]
        Pass
    }
}
