/*
 * Sends form-value POST requests under Settings.ServerUrl for joining a company and for
 * company-paid lot bookings, each through PostAsync with hasUser set to true.
 * AcceptInvitationAsync sends an invitation code. InitReservation sends only the ticket, and
 * CreateReservation posts the booking itself. Optional arguments are added to the form only when
 * they have a value, so the server never receives empty keys for them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Uri = System.Uri;

namespace Talsalia.Service
{
    /// <summary>
    /// Client for company membership and the company's own lot bookings. Every call is user-bound.
    /// </summary>
    public class CompanyService : BaseService, ICompanyService
    {
        /// <summary>
        /// A path starting with "/" resolves against the host root, so any path inside ServerUrl is
        /// dropped for these requests.
        /// </summary>
        Uri _baseUri = new Uri(Helpers.Settings.ServerUrl);

        public async Task<CompanyInvitationAcceptResponseDto> AcceptInvitationAsync(string ticket, string code)
        {
            var requestUri = new Uri(_baseUri, "/rest/company/acceptInvitation");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "code", code },
            };

            return await PostAsync<CompanyInvitationAcceptResponseDto>(requestUri, values, hasUser: true);
        }

        public async Task<CompanyReservationInitDto> InitReservation(string ticket)
        {
            var requestUri = new Uri(_baseUri, "/rest/company/reservationInit");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
            };

            return await PostAsync<CompanyReservationInitDto>(requestUri, values, hasUser: true);
        }

        /// <summary>
        /// Dates go out with minute precision. Without "from" the booking starts now; the alert
        /// goes under the singular key "alertBeforeMin", as for an ordinary reservation.
        /// </summary>
        public async Task<CompanyReservationResultDto> CreateReservation(string ticket, long lotId, long? carId, DateTime? from, DateTime to, int? alertBeforeMins)
        {
            var requestUri = new Uri(_baseUri, "/rest/company/reservation");

            // The end time is formatted with the invariant culture, so the digits and separators
            // do not depend on the phone's locale. A time of 14:05:59 goes out as "14:05", with
            // the seconds dropped.
            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "lotId", lotId.ToString() },
                { "to", to.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) },
            };
            // The carId key is added only when a car is chosen.
            if (carId.HasValue)
            {
                values.Add("carId", carId.ToString());
            }
            // Without a value the "from" key is left out entirely; when present it gets the same
            // minute-precision format as "to".
            if (from != null)
            {
                values.Add("from", from.Value.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            }
            // A null alert leaves the key out; otherwise the number of minutes is sent as plain
            // text, for example "15".
            if (alertBeforeMins != null)
            {
                values.Add("alertBeforeMin", alertBeforeMins.ToString());
            }

            return await PostAsync<CompanyReservationResultDto>(requestUri, values, hasUser: true);
        }
    }
}
