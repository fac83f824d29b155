/*
 * Wraps the parking server's REST endpoints in async methods. Each method joins a fixed path onto
 * the configured server URL and fills a string dictionary with named parameters. It then hands
 * that dictionary to the inherited PostAsync and returns the typed result. Optional values are
 * added only when present, so the server sees them as absent rather than blank. Every
 * list-returning method turns a null result into an empty list, while single-object calls return
 * whatever PostAsync yields. All but two calls pass hasUser as true; the lot search passes none,
 * and the position search passes it only when a ticket is given.
 */
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Uri = System.Uri;

namespace Talsalia.Service
{
    /// <summary>
    /// This class's own fields are set only when an instance is constructed and are only read
    /// afterwards.
    /// </summary>
    public class ParkingService : BaseService, IParkingService
    {
        /// <summary>
        /// Built once per instance from the setting. Uri's string constructor throws
        /// UriFormatException for a setting that is not a valid absolute address, so a bad setting
        /// fails when the service is created, not at the first request.
        /// </summary>
        Uri _baseUri = new Uri(Helpers.Settings.ServerUrl);
        /// <summary>
        /// Formats doubles with a period as the decimal separator whatever the device culture is,
        /// so 47.5 is sent as "47.5" and never "47,5".
        /// </summary>
        CultureInfo _en = new CultureInfo("en");

        public async Task<List<AvailableParkingLotDto>> SearchParkingLotsAsync(
            double latitude, double longitude, int radius, DateTime? from, long durationInMins, string lang, IList<int> requiredServices = null)
        {
            // The path starts with a slash, so combining it with the base replaces any path
            // already in the server URL and keeps only its scheme, host and port. Every endpoint
            // in this class follows the same rule.
            var requestUri = new Uri(_baseUri, "/rest/search");

            // Only the coordinates go through _en; lang is sent exactly as given.
            var values = new Dictionary<string, string>
            {
                { "lat", latitude.ToString(_en) },
                { "lng", longitude.ToString(_en) },
                { "radius", radius.ToString() },
                { "durationMins", durationInMins.ToString() },
                { "lang", lang },
            };
            // from is optional: when null the key is left out entirely. When set, it is sent as
            // year-month-day plus 24-hour hours and minutes in invariant culture, which drops
            // seconds and applies no time-zone conversion whatever its DateTimeKind.
            if (from != null)
            {
                values.Add("from", from.Value.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            }
            // An empty list is treated like null and omits the key. Otherwise the ids are joined
            // with commas, e.g. a list holding 1 and 3 becomes "1,3".
            if (requiredServices != null && requiredServices.Count > 0)
            {
                values.Add("requiredServices", string.Join(",", requiredServices));
            }

            var result = await PostAsync<List<AvailableParkingLotDto>>(requestUri, values);

            // A null result from PostAsync is replaced by an empty list, so callers can enumerate
            // without a null check.
            if (result == null)
            {
                result = new List<AvailableParkingLotDto>();
            }

            return result;
        }

        /// <summary>
        /// Uses the same parameter encoding as SearchParkingLotsAsync, scoped to one lot by lotId,
        /// and works with or without a ticket.
        /// </summary>
        public async Task<ParkingPositionSearchResultDto> SearchPositionInAParkingLotAsync(
            string ticket, long parkingLotId, DateTime? from, long durationInMins, string lang, IList<int> requiredServices = null)
        {
            var requestUri = new Uri(_baseUri, "/rest/searchPosition");

            var values = new Dictionary<string, string>
            {
                { "durationMins", durationInMins.ToString() },
                { "lang", lang },
                { "lotId", parkingLotId.ToString() },
            };

            // The ticket is optional here: null or empty omits the key. The same test decides
            // hasUser below, so the key and the flag always agree.
            if (!string.IsNullOrEmpty(ticket))
            {
                values.Add("ticket", ticket);
            }

            if (from != null)
            {
                values.Add("from", from.Value.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            }
            if (requiredServices != null && requiredServices.Count > 0)
            {
                values.Add("requiredServices", string.Join(",", requiredServices));
            }

            // Unlike the list searches, the result is returned as is, null included.
            return await PostAsync<ParkingPositionSearchResultDto>(requestUri, values, hasUser: !string.IsNullOrEmpty(ticket));
        }

        /// <summary>
        /// Records an address search together with its coordinates. Both address lines are sent as
        /// given, and the coordinates use _en so the decimal separator is a period.
        /// </summary>
        public async Task<bool> SaveAddressSearchAsync(string ticket, string address1, string address2, double latitude, double longitude)
        {
            var requestUri = new Uri(_baseUri, "/rest/saveAddressSearch");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "address", address1 },
                { "address2", address2 },
                { "lat", latitude.ToString(_en) },
                { "lng", longitude.ToString(_en) }
            };

            // The bool is whatever PostAsync yields; no fallback is applied here.
            return await PostAsync<bool>(requestUri, values, hasUser: true);
        }

        /// <summary>
        /// Like SearchReservationLotsAsync, this method forwards ct to PostAsync so a caller can
        /// abandon the lookup. term and max go through unchanged, with no trimming or range check.
        /// </summary>
        public async Task<List<HistorySearchItemDto>> SearchAddressHistoryAsync(string ticket, string term, int maxNumberOfResults, CancellationToken ct)
        {
            var requestUri = new Uri(_baseUri, "/rest/searchAddressHistory");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "term", term },
                { "max", maxNumberOfResults.ToString() }
            };

            var result = await PostAsync<List<HistorySearchItemDto>>(requestUri, values, ct, hasUser: true);

            // Empty list on null, matching the other list searches.
            if (result == null)
            {
                result = new List<HistorySearchItemDto>();
            }

            return result;
        }

        /// <summary>
        /// Same request shape as SearchAddressHistoryAsync against a different endpoint, including
        /// the forwarded CancellationToken and the empty-list fallback.
        /// </summary>
        public async Task<List<ReservationSearchItemDto>> SearchReservationLotsAsync(string ticket, string term, int maxNumberOfResults, CancellationToken ct)
        {
            var requestUri = new Uri(_baseUri, "/rest/searchReservationLots");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "term", term },
                { "max", maxNumberOfResults.ToString() }
            };

            var result = await PostAsync<List<ReservationSearchItemDto>>(requestUri, values, ct, hasUser: true);

            if (result == null)
            {
                result = new List<ReservationSearchItemDto>();
            }

            return result;
        }

        /// <summary>
        /// Sends only the ticket; a null result becomes an empty list.
        /// </summary>
        public async Task<List<ReservationDto>> GetReservationsAsync(string ticket)
        {
            var requestUri = new Uri(_baseUri, "/rest/reservations");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
            };

            var result = await PostAsync<List<ReservationDto>>(requestUri, values, hasUser: true);

            if (result == null)
            {
                result = new List<ReservationDto>();
            }

            return result;
        }

        /// <summary>
        /// The reservation id is sent under the key "id", while the cancel, fee, extension and
        /// parking calls use "reservationId". Each key must match what its endpoint reads.
        /// </summary>
        public async Task<ReservationDetailsDto> GetReservationDetailsAsync(string ticket, long id)
        {
            var requestUri = new Uri(_baseUri, "/rest/reservationDetail");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "id", id.ToString() },
            };

            var result = await PostAsync<ReservationDetailsDto>(requestUri, values, hasUser: true);

            return result;
        }

        /// <summary>
        /// The position id is sent under "id", and from uses the same minute-precision invariant
        /// format as the searches.
        /// </summary>
        public async Task<ReservationResultDto> ReservePositionAsync(string ticket, long positionId, DateTime? from, int durationInMins, int? alertBeforeMins)
        {
            var requestUri = new Uri(_baseUri, "/rest/reservation");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "id", positionId.ToString() },
                { "durationMins", durationInMins.ToString() },
            };

            if (from != null)
            {
                values.Add("from", from.Value.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            }

            // alertBeforeMins is sent only when set, under the singular key "alertBeforeMin".
            // Nullable ToString on a value gives its plain number, e.g. 15 becomes "15".
            if (alertBeforeMins != null)
            {
                values.Add("alertBeforeMin", alertBeforeMins.ToString());
            }

            var result = await PostAsync<ReservationResultDto>(requestUri, values, hasUser: true);

            return result;
        }

        /// <summary>
        /// Starts parking for an existing reservation. EndParkingAsync and OpenGateAsync take the
        /// same three inputs and build the same dictionary for their own endpoints.
        /// </summary>
        public async Task<ParkingStartResultDto> StartParkingAsync(string ticket, long reservationId, string gateIdentification = null)
        {
            var requestUri = new Uri(_baseUri, "/rest/startParking");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "reservationId", reservationId.ToString() },
            };

            // gateIdentification is omitted only when null, so an empty string is still sent.
            // PassService.OpenGateAsync also drops blank values.
            if (gateIdentification != null)
            {
                values.Add("gateIdentification", gateIdentification);
            }

            var result = await PostAsync<ParkingStartResultDto>(requestUri, values, hasUser: true);

            return result;
        }

        /// <summary>
        /// Returns the same ReservationResultDto type as ReservePositionAsync.
        /// GetCancellationFeeAsync sends identical values, so a caller can query the fee first with
        /// the same inputs.
        /// </summary>
        public async Task<ReservationResultDto> CancelReservationAsync(string ticket, long reservationId)
        {
            var requestUri = new Uri(_baseUri, "/rest/cancelReservation");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "reservationId", reservationId.ToString() },
            };
            
            var result = await PostAsync<ReservationResultDto>(requestUri, values, hasUser: true);

            return result;
        }

        public async Task<CancellationFeeResultDto> GetCancellationFeeAsync(string ticket, long reservationId)
        {
            var requestUri = new Uri(_baseUri, "/rest/cancellationFee");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "reservationId", reservationId.ToString() },
            };
            
            var result = await PostAsync<CancellationFeeResultDto>(requestUri, values, hasUser: true);

            return result;
        }

        public async Task<ParkingEndResultDto> EndParkingAsync(string ticket, long reservationId, string gateIdentification = null)
        {
            var requestUri = new Uri(_baseUri, "/rest/endParking");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "reservationId", reservationId.ToString() },
            };

            // Same null-only check as StartParkingAsync.
            if (gateIdentification != null)
            {
                values.Add("gateIdentification", gateIdentification);
            }

            var result = await PostAsync<ParkingEndResultDto>(requestUri, values, hasUser: true);

            return result;
        }

        public async Task<OpenGateResultDto> OpenGateAsync(string ticket, long reservationId, string gateIdentification = null)
        {
            var requestUri = new Uri(_baseUri, "/rest/openGate");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "reservationId", reservationId.ToString() },
            };

            // Same null-only gate check as the start and end calls.
            if (gateIdentification != null)
            {
                values.Add("gateIdentification", gateIdentification);
            }

            var result = await PostAsync<OpenGateResultDto>(requestUri, values, hasUser: true);

            return result;
        }

        /// <summary>
        /// rating is forwarded without range checking: any int, negatives included, is sent as its
        /// decimal text.
        /// </summary>
        public async Task<bool> RateReservationAsync(string ticket, long reservationId, int rating)
        {
            var requestUri = new Uri(_baseUri, "/rest/rate");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "reservationId", reservationId.ToString() },
                { "rating", rating.ToString() },
            };

            var result = await PostAsync<bool>(requestUri, values, hasUser: true);

            return result;
        }

        /// <summary>
        /// Pairs with GetExtensionFeeAsync and ExtendReservationAsync, which add extendWithMins to
        /// the same ticket and reservationId.
        /// </summary>
        public async Task<MaxExtensionDateResultDto> GetMaxExtensionDateAsync(string ticket, long reservationId)
        {
            var requestUri = new Uri(_baseUri, "/rest/maxExtensionDate");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "reservationId", reservationId.ToString() }
            };

            var result = await PostAsync<MaxExtensionDateResultDto>(requestUri, values, hasUser: true);

            return result;
        }


        /// <summary>
        /// Prices one extension length; GetExtensionFeeMultiAsync prices several in one request.
        /// </summary>
        public async Task<ExtensionFeeResultDto> GetExtensionFeeAsync(string ticket, long reservationId, int extendWithMins)
        {
            var requestUri = new Uri(_baseUri, "/rest/extensionFee");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "reservationId", reservationId.ToString() },
                { "extendWithMins", extendWithMins.ToString() },
            };

            var result = await PostAsync<ExtensionFeeResultDto>(requestUri, values, hasUser: true);

            return result;
        }
        public async Task<ExtensionFeeMultiResultDto> GetExtensionFeeMultiAsync(string ticket, long reservationId, List<int> extendWithMins)
        {
            var requestUri = new Uri(_baseUri, "/rest/extensionFeeMulti");

            // A list of minutes does not fit the one-string-per-key dictionary the other calls
            // use, so the whole set goes in one request object through PostJsonAsync. A null list
            // is not checked here.
            var request = new ExtensionFeeMultiRequest
            {
                Ticket = ticket,
                ReservationId = reservationId,
                ExtendWithMins = extendWithMins
            };
            var result = await PostJsonAsync<ExtensionFeeMultiResultDto>(requestUri, request, hasUser: true);

            return result;
        }

        /// <summary>
        /// Uses the same keys and values as GetExtensionFeeAsync, so the inputs used to quote a fee
        /// can be reused to perform the extension.
        /// </summary>
        public async Task<ExtendReservationResultDto> ExtendReservationAsync(string ticket, long reservationId, int extendWithMins)
        {
            var requestUri = new Uri(_baseUri, "/rest/extend");


            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "reservationId", reservationId.ToString() },
                { "extendWithMins", extendWithMins.ToString() },
            };

            var result = await PostAsync<ExtendReservationResultDto>(requestUri, values, hasUser: true);

            return result;
        }

        public async Task<CurrentReservationDto> GetCurrentReservationAsync(string ticket)
        {
            var requestUri = new Uri(_baseUri, "/rest/currentReservation");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket }
            };

            // Returned directly; a null is not replaced as the list calls do.
            var result = await PostAsync<CurrentReservationDto>(requestUri, values, hasUser: true);

            return result;
        }

        public async Task<CurrentActivitiesDto> GetCurrentActivitiesAsync(string ticket)
        {
            var requestUri = new Uri(_baseUri, "/rest/currentActivities");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket }
            };

            var result = await PostAsync<CurrentActivitiesDto>(requestUri, values, hasUser: true);

            return result;
        }

        /// <summary>
        /// The reservation id arrives as a string and is sent under "id" without parsing, unlike
        /// the long ids used elsewhere.
        /// </summary>
        public async Task<GuestReservationAcceptResultDto> AcceptGuestReservation(string ticket, string reservationId)
        {
            var requestUri = new Uri(_baseUri, "/rest/guest/accept");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "id", reservationId }
            };

            var result = await PostAsync<GuestReservationAcceptResultDto>(requestUri, values, hasUser: true);

            return result;
        }

        public async Task<ReservationsAndPassesDto> GetReservationsAndPassesAsync(string ticket)
        {
            var requestUri = new Uri(_baseUri, "/rest/reservationsAndPasses");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket }
            };

            // Returned as is; no empty fallback is built for this combined result.
            var result = await PostAsync<ReservationsAndPassesDto>(requestUri, values, hasUser: true);

            return result;
        }

        /// <summary>
        /// Sends the ticket and reservation id and returns the price result unchanged, null
        /// included.
        /// </summary>
        public async Task<ReservationPriceResultdto> GetCurrentPrice(string ticket, long reservationId)
        {
            var requestUri = new Uri(_baseUri, "/rest/reservationCurrentPrice");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "reservationId", reservationId.ToString() }
            };

            var result = await PostAsync<ReservationPriceResultdto>(requestUri, values, hasUser: true);

            return result;
        }
    }
}
