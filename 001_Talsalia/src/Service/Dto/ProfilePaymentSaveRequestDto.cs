/*
 * Request body for saving payment settings: a ticket string plus the editable fields of
 * ProfilePaymentDto, without the user id, balance or company.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ProfilePaymentSaveRequestDto
    {
        [JsonProperty("ticket")]
        public string Ticket { get; set; }
        
        [JsonProperty("invoiceRequired")]
        public bool InvoiceRequired { get; set; }

        [JsonProperty("billingCompanyName")]
        public string BillingCompanyName { get; set; }

        [JsonProperty("billingTaxNumber")]
        public string BillingTaxNumber { get; set; }

        [JsonProperty("currentBankCardId")]
        public long? CurrentBankCardId { get; set; }

        [JsonProperty("billingCompanyAddress")]
        public AddressDto BillingCompanyAddress { get; set; }

        /// <summary>
        /// Unlike ProfileCarsSaveRequestDto, no constructor fills BankCards, so it serializes as
        /// null unless the caller sets it.
        /// </summary>
        [JsonProperty("bankCards")]
        public List<BankCardDto> BankCards { get; set; }

        [JsonProperty("paymentMode")]
        public PaymentMode PaymentMode { get; set; }
    }
}
