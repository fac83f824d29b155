/*
 * Maps the JSON reply that describes a charging process. It holds a status block with power,
 * current, price and start and end times, plus charger details, invoice rows, service fee, payment
 * mode and company. Both dates are read through CustomDateTimeConverter, and whether charging is
 * still running is derived from the end time rather than sent.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class ChargingProcessStatusResultDto : BaseResponseDto
    {
        [JsonProperty(PropertyName = "status")]
        public ChargingStatusInfoDto Status { get; set; }

        [JsonProperty(PropertyName = "charger")]
        public ChargerInfoDto Charger { get; set; }

        [JsonProperty(PropertyName = "invoiceRows")]
        public List<ChargingInvoiceRowDto> InvoiceRows { get; set; }

        [JsonProperty(PropertyName = "serviceFee")]
        public float ServiceFee { get; set; }

        [JsonProperty(PropertyName = "paymentMode")]
        public PaymentMode PaymentMode { get; set; }

        [JsonProperty(PropertyName = "company")]
        public CustomerCompanyDto Company { get; set; }

        public ChargingProcessStatusResultDto()
        {
            // Starts the list empty so a reply without an invoiceRows key still yields a non-null
            // list.
            this.InvoiceRows = new List<ChargingInvoiceRowDto>();
        }
    }

    public class ChargingStatusInfoDto
    {
        [JsonProperty(PropertyName = "throughputPower")]
        public float ThroughputPower { get; set; }

        [JsonProperty(PropertyName = "totalPower")]
        public float TotalPower { get; set; }

        [JsonProperty(PropertyName = "actualCurrent")]
        public float ActualCurrent { get; set; }

        [JsonProperty(PropertyName = "currentPrice")]
        public float CurrentPrice { get; set; }

        [JsonProperty(PropertyName = "chargeStart")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime ChargeStart { get; set; }

        /// <summary>
        /// Nullable, so it can be absent while the process runs; IsChargingInProgress depends on
        /// it.
        /// </summary>
        [JsonProperty(PropertyName = "chargeEnd")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? ChargeEnd { get; set; }

        [JsonProperty(PropertyName = "stopReason")]
        public ChargingStopReasonEnum? StopReason { get; set; }

        /// <summary>
        /// Computed, not read from JSON: a null ChargeEnd gives true, and any value gives false.
        /// </summary>
        public bool IsChargingInProgress => !ChargeEnd.HasValue;
    }
}
