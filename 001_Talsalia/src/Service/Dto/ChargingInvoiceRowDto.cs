/*
 * One invoice line of a charging process: row id, title, amount with its unit string, and gross
 * amount, all mapped by Json.NET.
 */
using Talsalia.Helpers;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ChargingInvoiceRowDto
    {
        [JsonProperty("invoiceRowId")]
        public long InvoiceRowId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("amount")]
        public float Amount { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("grossAmount")]
        public float GrossAmount { get; set; }
    }
}
