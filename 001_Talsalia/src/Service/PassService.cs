/*
 * Wraps the pass-related REST endpoints with the same pattern as the parking calls. Each method
 * joins a fixed path onto the configured server URL and puts named string parameters in a
 * dictionary. It then posts them with PostAsync, always with hasUser set to true. Optional values
 * such as a start date, a car id or a gate name are added only when present. The two list calls
 * return an empty list instead of null, and the others return PostAsync's result unchanged.
 */
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Uri = System.Uri;

namespace Talsalia.Service
{
    public class PassService : BaseService, IPassService
    {
        /// <summary>
        /// Same base address rule as the parking calls: each path's leading slash drops any path
        /// part of the server URL, and an invalid setting throws when the service is created.
        /// </summary>
        Uri _baseUri = new Uri(Helpers.Settings.ServerUrl);

        public async Task<List<PassDto>> GetPinnedPassesAsync(string ticket)
        {
            var requestUri = new Uri(_baseUri, "/rest/pinnedPasses");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
            };

            var result = await PostAsync<List<PassDto>>(requestUri, values, hasUser: true);

            // A null result becomes an empty list so callers can enumerate directly.
            if (result == null)
            {
                result = new List<PassDto>();
            }

            return result;
        }

        /// <summary>
        /// icon is sent as its ToString text, so the server receives whatever that produces for
        /// PassIcon.
        /// </summary>
        public async Task<PassSaveResultDto> SavePassIcon(string ticket, long passId, PassIcon icon)
        {
            var requestUri = new Uri(_baseUri, "/rest/savePassIcon");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "passId", passId.ToString() },
                { "icon", icon.ToString() }
            };

            return await PostAsync<PassSaveResultDto>(requestUri, values, hasUser: true);
        }

        public async Task<PassSaveResultDto> SavePassPinned(string ticket, long passId, bool isPinned)
        {
            var requestUri = new Uri(_baseUri, "/rest/savePassPinned");

            // bool.ToString gives "True" or "False" with a capital first letter, and that exact
            // text is sent as pinned.
            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "passId", passId.ToString() },
                { "pinned", isPinned.ToString() }
            };

            return await PostAsync<PassSaveResultDto>(requestUri, values, hasUser: true);
        }

        public async Task<PassOpenGateResultDto> OpenGateAsync(string ticket, long passId, long? carId = null, string gateIdentification = null)
        {
            var requestUri = new Uri(_baseUri, "/rest/openGatePass");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "passId", passId.ToString() },
            };

            // Null, empty and whitespace-only gate values are all omitted here, a wider test than
            // the null-only check in the parking gate calls.
            if (!string.IsNullOrWhiteSpace(gateIdentification))
            {
                values.Add("gateIdentification", gateIdentification);
            }

            // carId is sent only when it has a value; Nullable ToString then gives its plain
            // digits, e.g. 42 becomes "42".
            if (carId.HasValue)
            {
                values.Add("carId", carId.ToString());
            }

            var result = await PostAsync<PassOpenGateResultDto>(requestUri, values, hasUser: true);
            return result;
        }

        public async Task<List<AvailablePassDto>> GetAvailablePasses(string ticket, long parkingLotId)
        {
            var requestUri = new Uri(_baseUri, "/rest/availablePasses");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "parkingLotId", parkingLotId.ToString() }
            };

            var result = await PostAsync<List<AvailablePassDto>>(requestUri, values, hasUser: true);

            // Empty list on null, as in GetPinnedPassesAsync.
            if (result == null)
            {
                result = new List<AvailablePassDto>();
            }

            return result;
        }

        public async Task<BuyPassResultDto> BuyPass(string ticket, long availablePassId, PaymentMode paymentMode, DateTime? startDate = null)
        {
            var requestUri = new Uri(_baseUri, "/rest/buyPass");

            // paymentMode is sent as its ToString text.
            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "availablePassId", availablePassId.ToString() },
                { "paymentMode", paymentMode.ToString() },
            };

            // startDate is date only: year-month-day in invariant culture, dropping any time of
            // day, and left out entirely when null.
            if (startDate.HasValue)
            {
                values.Add("startDate", startDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }

            var result = await PostAsync<BuyPassResultDto>(requestUri, values, hasUser: true);

            return result;
        }

        public async Task<PassReservationDetailsDto> GetReservationDetails(string ticket, long reservationId)
        {
            var requestUri = new Uri(_baseUri, "/rest/passReservationDetail");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "id", reservationId.ToString() },
            };

            var result = await PostAsync<PassReservationDetailsDto>(requestUri, values, hasUser: true);

            return result;
        }

        /// <summary>
        /// Reuses PassOpenGateResultDto as the result type of this parking-start check.
        /// </summary>
        public async Task<PassOpenGateResultDto> GetPassParkingStartInfo(string ticket, long passId)
        {
            var requestUri = new Uri(_baseUri, "/rest/isPassParkingStarted");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "passId", passId.ToString() }
            };

            var result = await PostAsync<PassOpenGateResultDto>(requestUri, values, hasUser: true);
            return result;
        }

        public async Task<ParkingCompleteResultDto> GetPassParkingComplitionInfo(string ticket, long reseravtionId)
        {
            var requestUri = new Uri(_baseUri, "/rest/isPassParkingEnded");

            // The reservation id goes under "id", as in GetReservationDetails.
            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "id", reseravtionId.ToString() }
            };

            var result = await PostAsync<ParkingCompleteResultDto>(requestUri, values, hasUser: true);
            return result;
        }
    }
}
