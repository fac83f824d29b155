/*
 * Adds the new notification date, read through CustomDateTimeConverter. It is not nullable, so a
 * missing key leaves DateTime.MinValue.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;

namespace Talsalia.Service.Dto
{
    public class StreetParkingNotificationPostponeResultDto : BaseResponseDto
    {
        [JsonProperty("newNotificationDate")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime NewNotificationDate { get; set; }
    }
}
