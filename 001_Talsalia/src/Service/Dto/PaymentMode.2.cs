/*
 * Chooses between paying by bank card or by company; the same enum is passed to the charging and
 * bike parking calls.
 */
using Talsalia.Resource;
using System.ComponentModel.DataAnnotations;

namespace Talsalia.Service.Dto
{
    public enum PaymentMode
    {
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PaymentMode_BankCard")]
        BANK_CARD,
        [Display(ResourceType = typeof(TalsaliaResources), Name = "PaymentMode_Company")]
        COMPANY
    }
}
