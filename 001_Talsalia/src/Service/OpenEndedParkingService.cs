/*
 * Wraps the /rest/openEnded endpoints under Settings.ServerUrl. Each method fills a key-value
 * dictionary and posts it through BaseService.PostAsync. It passes hasUser true whenever a ticket
 * goes along; the two searches add the ticket only if one is present. Starting a parking may take
 * two calls, first without a gate and then with the chosen one. The two status calls look up a
 * start by position id and a completion by reservation id.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Uri = System.Uri;

namespace Talsalia.Service
{
    /// <summary>
    /// Client for parking without a planned end. Searches work with or without a ticket; the
    /// session calls are user-bound. Such a parking is ended through IParkingService.EndParkingAsync.
    /// </summary>
    public class OpenEndedParkingService : BaseService, IOpenEndedParkingService
    {
        /// <summary>
        /// Request paths below begin with '/', so by URI resolution rules they replace any path
        /// that the server URL itself carries.
        /// </summary>
        Uri _baseUri = new Uri(Helpers.Settings.ServerUrl);
        /// <summary>
        /// Coordinates always go out with a dot as the decimal separator.
        /// </summary>
        CultureInfo _en = new CultureInfo("en");

        /// <summary>
        /// Lists parking lots around a point. A null result from PostAsync is replaced by an empty
        /// list, so a caller gets an empty list rather than null.
        /// </summary>
        public async Task<List<AvailableParkingLotDto>> SearchParkingLotsAsync(string ticket, double latitude, double longitude, int radius, string lang, IList<int> requiredServices = null)
        {
            var requestUri = new Uri(_baseUri, "/rest/openEnded/search");

            // Only the coordinates go through _en. For example, 47.4979 is always sent as
            // "47.4979".
            var values = new Dictionary<string, string>
            {
                { "lat", latitude.ToString(_en) },
                { "lng", longitude.ToString(_en) },
                { "radius", radius.ToString() },
                { "lang", lang },
            };
            // Anonymous searches are allowed: without a ticket the key is left out, and hasUser
            // below becomes false.
            if (!string.IsNullOrEmpty(ticket))
            {
                values.Add("ticket", ticket);
            }
            // Required services go as one comma-joined value: [1] gives "1"
            // (LotService.CAR_CHARGING) and [1, 3] gives "1,3". A null or empty list adds no key.
            if (requiredServices != null && requiredServices.Count > 0)
            {
                values.Add("requiredServices", string.Join(",", requiredServices));
            }

            // hasUser follows the same test as the ticket key above, so the two always agree.
            var result = await PostAsync<List<AvailableParkingLotDto>>(requestUri, values, hasUser: !string.IsNullOrEmpty(ticket));

            if (result == null)
            {
                result = new List<AvailableParkingLotDto>();
            }

            return result;
        }

        /// <summary>
        /// Unlike the lot search, this has no null check, so whatever PostAsync returns reaches the
        /// caller unchanged.
        /// </summary>
        public async Task<OpenEndedParkingPositionSearchResultDto> SearchPositionInAParkingLotAsync(string ticket, long parkingLotId, string lang, IList<int> requiredServices = null)
        {
            var requestUri = new Uri(_baseUri, "/rest/openEnded/searchPosition");

            // The lot id comes from a lot returned by SearchParkingLotsAsync; ticket and services
            // follow the same rules as there.
            var values = new Dictionary<string, string>
            {
                { "lotId", parkingLotId.ToString() },
                { "lang", lang },
            };
            if (!string.IsNullOrEmpty(ticket))
            {
                values.Add("ticket", ticket);
            }
            if (requiredServices != null && requiredServices.Count > 0)
            {
                values.Add("requiredServices", string.Join(",", requiredServices));
            }

            return await PostAsync<OpenEndedParkingPositionSearchResultDto>(requestUri, values, hasUser: !string.IsNullOrEmpty(ticket));
        }

        /// <summary>
        /// Without a gate the server answers the lot's gates to pick from; with one it opens it.
        /// </summary>
        public async Task<ParkingStartResultDto> StartParkingAsync(string ticket, long positionId, long? carId, PaymentMode paymentMode, string gateIdentification = null, IList<int> requiredServices = null)
        {
            // The ticket is always sent and hasUser is always true here, so this call needs a
            // signed-in user.
            var requestUri = new Uri(_baseUri, "/rest/openEnded/startParking");

            // paymentMode.ToString() sends the enum member's name, not its number.
            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "positionId", positionId.ToString() },
                { "paymentMode", paymentMode.ToString() },
            };
            // With no car the key is omitted. Otherwise the nullable's ToString gives the plain
            // number, for example 42 becomes "42".
            if (carId.HasValue)
            {
                values.Add("carId", carId.ToString());
            }
            // Only null skips the gate. An empty string is still sent as a gate identification.
            if (gateIdentification != null)
            {
                values.Add("gateIdentification", gateIdentification);
            }
            // Required services are comma-joined as in the searches.
            if (requiredServices != null && requiredServices.Count > 0)
            {
                values.Add("requiredServices", string.Join(",", requiredServices));
            }

            return await PostAsync<ParkingStartResultDto>(requestUri, values, hasUser: true);
        }

        /// <summary>
        /// Reads one open-ended reservation by its id; this needs a user.
        /// </summary>
        public async Task<OpenEndedReservationDetailsDto> GetReservationDetailsAsync(string ticket, long id)
        {
            var requestUri = new Uri(_baseUri, "/rest/openEnded/reservationDetail");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "id", id.ToString() },
            };

            return await PostAsync<OpenEndedReservationDetailsDto>(requestUri, values, hasUser: true);
        }

        /// <summary>
        /// Asks whether the parking with the given reservation id has ended; this needs a user.
        /// </summary>
        public async Task<ParkingCompleteResultDto> GetOpenEndedParkingComplitionInfo(string ticket, long id)
        {
            var requestUri = new Uri(_baseUri, "/rest/openEnded/isParkingEnded");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "id", id.ToString() },
            };

            return await PostAsync<ParkingCompleteResultDto>(requestUri, values, hasUser: true);
        }

        /// <summary>
        /// Asks by position, because an asynchronous start has no reservation id yet on the
        /// caller's side.
        /// </summary>
        public async Task<ParkingStartResultDto> GetOpenEndedParkingStartInfo(string ticket, long positionId)
        {
            // Posts the position id chosen for StartParkingAsync, not a reservation id.
            var requestUri = new Uri(_baseUri, "/rest/openEnded/isParkingStarted");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "positionId", positionId.ToString() },
            };

            return await PostAsync<ParkingStartResultDto>(requestUri, values, hasUser: true);
        }
    }
}
