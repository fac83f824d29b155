/*
 * Maps a coupon: its code, value and validity window, and the parking lot names and service types
 * it lists. Both dates are read through CustomDateTimeConverter.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class CouponDto
    {
        /// <summary>
        /// Both lists start empty, so a coupon whose JSON omits parkingLotNames or serviceTypes
        /// still has non-null lists.
        /// </summary>
        public CouponDto()
        {
            ParkingLotNames = new List<string>();
            ServiceTypes = new List<InvoiceableType>();
        }

        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "value")]
        public float Value { get; set; }

        [JsonProperty(PropertyName = "validFrom")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime ValidFrom { get; set; }

        [JsonProperty(PropertyName = "validTo")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime ValidTo { get; set; }

        [JsonProperty(PropertyName = "parkingLotNames")]
        public List<string> ParkingLotNames { get; set; }

        [JsonProperty(PropertyName = "serviceTypes")]
        public List<InvoiceableType> ServiceTypes { get; set; }
    }
}
