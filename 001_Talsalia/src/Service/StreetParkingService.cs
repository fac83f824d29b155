/*
 * Wraps the street parking endpoints: zone search by coordinates, zone profile, parking details
 * and current price, starting, stopping and restarting a parking, renewal settings, and the
 * ongoing notification controls. Every method builds an absolute URI from the configured server
 * URL and a fixed path, fills a string dictionary with its arguments and passes it to the
 * PostAsync helper inherited from BaseService, returning that result unchanged. Zone search never
 * sends a ticket, the zone profile call sends one only when it is given, and every other call
 * sends it with addTicket true. All values are turned into strings here, so the formatting rules
 * in this class decide exactly what the server receives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;

namespace Talsalia.Service
{
    public class StreetParkingService : BaseService, IStreetParkingService
    {
        private readonly Uri _baseUri = new Uri(Settings.ServerUrl);
        /// <summary>
        /// Culture used only for coordinates. English writes "." as the decimal separator, so 24.75
        /// goes out as "24.75" even on a device whose own culture would write "24,75".
        /// </summary>
        private readonly CultureInfo _en = new CultureInfo("en");

        /// <summary>
        /// Needs no ticket: only the two formatted coordinates are posted, with addTicket false.
        /// </summary>
        public async Task<StreetParkingSearchResultDto> SearchParkingZonesAsync(double latitude, double longitude)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/street/parkingZones");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "lat", latitude.ToString(_en) },
                { "lng", longitude.ToString(_en) }
            };
            StreetParkingSearchResultDto response = await PostAsync<StreetParkingSearchResultDto>(requestUri, values, null, false);
            return response;
        }

        /// <summary>
        /// Ticket and car type are both optional. A null or empty ticket is left out of the payload
        /// and addTicket becomes false; a missing carType adds no key at all. A given car type is
        /// sent as its enum member name from ToString(). The zone code is always added, even when
        /// null.
        /// </summary>
        public async Task<StreetParkingZoneInfoResultDto> GetParkingZoneProfileAsync(string ticket, string zoneCode, CarType? carType = null)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/street/parkingZoneProfile/v2");
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(ticket))
            {
                values.Add("ticket", ticket);
            }
            values.Add("zoneCode", zoneCode);
            if (carType.HasValue)
            {
                values.Add("carType", carType.Value.ToString());
            }
            StreetParkingZoneInfoResultDto response = await PostAsync<StreetParkingZoneInfoResultDto>(requestUri, values, null, !String.IsNullOrEmpty(ticket));
            return response;
        }

        /// <summary>
        /// The id is formatted with the parameterless ToString(), so it goes out as plain digits,
        /// with a leading minus sign for a negative value.
        /// </summary>
        public async Task<StreetParkingDetailsDto> GetStreetParkingDetailsAsync(string ticket, long streetParkingId)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/street/streetParkingDetails");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "streetParkingId", streetParkingId.ToString() }
            };
            StreetParkingDetailsDto response = await PostAsync<StreetParkingDetailsDto>(requestUri, values, null, true);
            return response;
        }

        public async Task<StreetParkingPriceResultDto> GetCurrentPriceAsync(string ticket, long streetParkingId)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/street/streetParkingCurrentPrice");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "streetParkingId", streetParkingId.ToString() }
            };
            StreetParkingPriceResultDto response = await PostAsync<StreetParkingPriceResultDto>(requestUri, values, null, true);
            return response;
        }

        /// <summary>
        /// The five required fields are always sent; the bools go out as "True" or "False" and
        /// paymentMode as its enum member name. Each nullable argument adds its key only when it
        /// has a value, so null means the key is absent rather than sent empty.
        /// </summary>
        public async Task<StreetParkingStartResultDto> StartParkingAsync(string ticket, string zoneCode, bool renew, bool renewNextDay, long? carId, PaymentMode paymentMode, int? ongoingNotificationMinutes, DateTime? ongoingNotificationDate)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/street/startStreetParking");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "zoneCode", zoneCode },
                { "renew", renew.ToString() },
                { "renewNextDay", renewNextDay.ToString() },
                { "paymentMode", paymentMode.ToString() }
            };
            if (carId != null)
            {
                values.Add("carId", carId.ToString());
            }
            if (ongoingNotificationMinutes != null)
            {
                values.Add("ongoingNotificationMinutes", ongoingNotificationMinutes.ToString());
            }
            if (ongoingNotificationDate != null)
            {
                // Invariant culture with "yyyy-MM-dd HH:mm" gives a 24-hour time, so 3:05 PM
                // becomes "15:05" and seconds are dropped. The DateTime is formatted as passed,
                // with no conversion between local time and UTC.
                values.Add("ongoingNotificationDate", ongoingNotificationDate.Value.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            }
            StreetParkingStartResultDto response = await PostAsync<StreetParkingStartResultDto>(requestUri, values, null, true);
            return response;
        }

        public async Task<StreetParkingEndResultDto> EndParkingAsync(string ticket, long streetParkingId)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/street/stopStreetParking");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "streetParkingId", streetParkingId.ToString() }
            };
            StreetParkingEndResultDto response = await PostAsync<StreetParkingEndResultDto>(requestUri, values, null, true);
            return response;
        }

        /// <summary>
        /// Both renewal flags are sent on every call as "True" or "False", so the caller passes the
        /// full desired pair, not just the flag that changed.
        /// </summary>
        public async Task<StreetParkingRenewalResultDto> SaveRenewalAsync(string ticket, long streetParkingId, bool renew, bool renewNextDay)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/street/saveRenewal");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "streetParkingId", streetParkingId.ToString() },
                { "renew", renew.ToString() },
                { "renewNextDay", renewNextDay.ToString() }
            };
            StreetParkingRenewalResultDto response = await PostAsync<StreetParkingRenewalResultDto>(requestUri, values, null, true);
            return response;
        }

        /// <summary>
        /// Sends only the ticket and the existing parking id, and returns the same result type as
        /// StartParkingAsync.
        /// </summary>
        public async Task<StreetParkingStartResultDto> RestartParkingAsync(string ticket, long streetParkingId)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/street/restartStreetParking");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "streetParkingId", streetParkingId.ToString() }
            };
            StreetParkingStartResultDto response = await PostAsync<StreetParkingStartResultDto>(requestUri, values, null, true);
            return response;
        }

        public async Task<StreetParkingDisableNotificationResultDto> DisableNotificationAsync(string ticket, long streetParkingId)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/street/disableOngoingNotification");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "streetParkingId", streetParkingId.ToString() }
            };
            StreetParkingDisableNotificationResultDto response = await PostAsync<StreetParkingDisableNotificationResultDto>(requestUri, values, null, true);
            return response;
        }

        /// <summary>
        /// The minutes are forwarded without any range check, so zero or a negative value reaches
        /// the server unchanged.
        /// </summary>
        public async Task<StreetParkingNotificationPostponeResultDto> PostponeNotificationAsync(string ticket, long streetParkingId, int postponeByMinutes)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/street/postponeNotification");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "streetParkingId", streetParkingId.ToString() },
                { "postponeByMinutes", postponeByMinutes.ToString() }
            };
            StreetParkingNotificationPostponeResultDto response = await PostAsync<StreetParkingNotificationPostponeResultDto>(requestUri, values, null, true);
            return response;
        }
    }
}
