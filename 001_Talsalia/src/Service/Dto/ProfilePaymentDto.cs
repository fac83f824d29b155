/*
 * Reads the payment section of a profile: invoice and billing company data, balance, the selected
 * bank card id, the card list, the payment mode and the customer company.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ProfilePaymentDto
    {
        [JsonProperty("registeredUserId")]
        public string UserId { get; set; }
        
        [JsonProperty("invoiceRequired")]
        public bool InvoiceRequired { get; set; }

        [JsonProperty("billingCompanyName")]
        public string BillingCompanyName { get; set; }

        [JsonProperty("billingTaxNumber")]
        public string BillingTaxNumber { get; set; }

        [JsonProperty("currentBalance")]
        public float CurrentBalance { get; set; }

        [JsonProperty("currentBankCardId")]
        public long? CurrentBankCardId { get; set; }

        [JsonProperty("billingCompanyAddress")]
        public AddressDto BillingCompanyAddress { get; set; }

        [JsonProperty("bankCards")]
        public List<BankCardDto> BankCards { get; set; }

        /// <summary>
        /// PaymentMode is not nullable, so a reply without paymentMode leaves the enum's default
        /// value.
        /// </summary>
        [JsonProperty("paymentMode")]
        public PaymentMode PaymentMode { get; set; }

        [JsonProperty("company")]
        public CustomerCompanyDto Company { get; set; }
    }
}
