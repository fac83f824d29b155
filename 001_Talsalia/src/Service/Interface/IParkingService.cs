using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talsalia.Service.Dto;

namespace Talsalia.Service.Interface
{
    /// <summary>
    /// Booking of parking lots for a given start time and duration, from search through
    /// reservation, start, extension and end.
    /// </summary>
    public interface IParkingService
    {
        /// <summary>
        /// Search parking lots
        /// </summary>
        /// <param name="latitude">degree</param>
        /// <param name="longitude">degree</param>
        /// <param name="radius">meters</param>
        /// <param name="from"></param>
        /// <param name="durationInMins"></param>
        /// <param name="lang"></param>
        /// <returns></returns>
        Task<List<AvailableParkingLotDto>> SearchParkingLotsAsync(double latitude, double longitude, int radius, DateTime? from, long durationInMins, string lang, IList<int> requiredServices = null);

        /// <summary>
        /// Search for available position in a parking lot
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="parkingLotId"></param>
        /// <param name="from"></param>
        /// <param name="durationInMins"></param>
        /// <param name="lang"></param>
        /// <returns></returns>
        Task<ParkingPositionSearchResultDto> SearchPositionInAParkingLotAsync(string ticket, long parkingLotId, DateTime? from, long durationInMins, string lang, IList<int> requiredServices = null);

        /// <summary>
        /// Saves the address search history
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <param name="address1">Address1</param>
        /// <param name="address2">Address2</param>
        /// <param name="latitude">Latitude</param>
        /// <param name="longitude">Longitude</param>
        /// <returns></returns>
        Task<bool> SaveAddressSearchAsync(string ticket, string address1, string address2, double latitude, double longitude);

        /// <summary>
        /// Searchs the address history based on the term
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <param name="term">Search term</param>
        /// <param name="maxNumberOfResults">Maximum number of results</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns></returns>
        Task<List<HistorySearchItemDto>> SearchAddressHistoryAsync(string ticket, string term, int maxNumberOfResults, CancellationToken ct);

        /// <summary>
        /// Searchs the reservations history based on the term
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <param name="term">Search term</param>
        /// <param name="maxNumberOfResults">Maximum number of results</param>
        /// <param name="ct">Cancellation token</param>
        Task<List<ReservationSearchItemDto>> SearchReservationLotsAsync(string ticket, string term, int maxNumberOfResults, CancellationToken ct);

        /// <summary>
        /// Gets reservation history for the current user
        /// </summary>
        /// <param name="ticket">User ticket</param>
        Task<List<ReservationDto>> GetReservationsAsync(string ticket);

        /// <summary>
        /// Gets reservation history for the current user
        /// </summary>
        /// <param name="ticket">User ticket</param>
        Task<ReservationsAndPassesDto> GetReservationsAndPassesAsync(string ticket);

        /// <summary>
        /// Gets the reservation details
        /// </summary>
        /// <param name="ticket">User ticket</param>
        /// <param name="id">Reservation order Id</param>
        /// <returns></returns>
        Task<ReservationDetailsDto> GetReservationDetailsAsync(string ticket, long id);

        /// <summary>
        /// Reserve a position in a PL
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="positionId"></param>
        /// <param name="from"></param>
        /// <param name="durationInMins"></param>
        /// <param name="alertBeforeMins"></param>
        /// <returns></returns>
        Task<ReservationResultDto> ReservePositionAsync(string ticket, long positionId, DateTime? from, int durationInMins, int? alertBeforeMins);

        /// <summary>
        /// Start parking
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="reservationId"></param>
        /// <param name="gateIdentification"></param>
        /// <returns></returns>
        Task<ParkingStartResultDto> StartParkingAsync(string ticket, long reservationId, string gateIdentification = null);

        /// <summary>
        /// Cancel a reservation
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="reservationId"></param>
        /// <returns></returns>
        Task<ReservationResultDto> CancelReservationAsync(string ticket, long reservationId);

        /// <summary>
        /// Get cancellation fee
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="reservationId"></param>
        /// <returns></returns>
        Task<CancellationFeeResultDto> GetCancellationFeeAsync(string ticket, long reservationId);

        /// <summary>
        /// End parking
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="reservationId"></param>
        /// <param name="gateIdentification"></param>
        /// <returns></returns>
        Task<ParkingEndResultDto> EndParkingAsync(string ticket, long reservationId, string gateIdentification = null);

        /// <summary>
        /// Open gate
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="reservationId"></param>
        /// <param name="gateIdentification"></param>
        /// <returns></returns>
        Task<OpenGateResultDto> OpenGateAsync(string ticket, long reservationId, string gateIdentification = null);

        /// <summary>
        /// Rates a specific reservation by giving the rating score (1..5)
        /// </summary>
        /// <param name="ticket">User ticket</param>
        /// <param name="reservationId">Reservation id</param>
        /// <param name="rating">Rating score</param>
        Task<bool> RateReservationAsync(string ticket, long reservationId, int rating);

        /// <summary>
        /// Gets reservation's max extension date
        /// </summary>
        /// <param name="ticket">User ticket</param>
        /// <param name="reservationId">Reservation Id</param>
        Task<MaxExtensionDateResultDto> GetMaxExtensionDateAsync(string ticket, long reservationId);
       
        /// <summary>
        /// Gets extension fee of reservation
        /// </summary>
        /// <param name="ticket">User ticket</param>
        /// <param name="reservationId">Reservation Id</param>
        /// <param name="extendWithMins">extend with minutes</param>
        Task<ExtensionFeeResultDto> GetExtensionFeeAsync(string ticket, long reservationId, int extendWithMins);

        /// <summary>
        /// Gets fees for several extension lengths in one call. For example, [15, 30, 60] returns
        /// three quotes.
        /// </summary>
        Task<ExtensionFeeMultiResultDto> GetExtensionFeeMultiAsync(string ticket, long reservationId, List<int> extendWithMins);

        /// <summary>
        /// Extends an existing reservation
        /// </summary>
        /// <param name="ticket">User ticket</param>
        /// <param name="reservationId">Reservation Id</param>
        /// <param name="extendWithMins">extend with minutes</param>
        /// <returns></returns>
        Task<ExtendReservationResultDto> ExtendReservationAsync(string ticket, long reservationId, int extendWithMins);
        
        /// <summary>
        /// Gets the currently active reservation (if any)
        /// </summary>
        /// <param name="ticket">User Ticket</param>
        /// <returns></returns>
        Task<CurrentReservationDto> GetCurrentReservationAsync(string ticket);

        /// <summary>
        /// Gets the currently active reservation & passes (if any)
        /// </summary>
        /// <param name="ticket">User Ticket</param>
        /// <returns></returns>
        Task<CurrentActivitiesDto> GetCurrentActivitiesAsync(string ticket);

        /// <summary>
        /// Accepts or rejects the given reservation
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <param name="reservationId">Reservation Id</param>
        /// <returns></returns>
        Task<GuestReservationAcceptResultDto> AcceptGuestReservation(string ticket, string reservationId);

        /// <summary>
        /// Current price of a running reservation.
        /// </summary>
        Task<ReservationPriceResultdto> GetCurrentPrice(string ticket, long reservationId);
    }
}
