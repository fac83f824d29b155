using System.Collections.Generic;
using System.Threading.Tasks;
using Talsalia.Service.Dto;

namespace Talsalia.Service.Interface
{
    /// <summary>
    /// Open-ended parking has no fixed end time or duration, unlike IParkingService searches. Most
    /// calls need the user ticket.
    /// </summary>
    public interface IOpenEndedParkingService
    {
        /// <summary>
        /// Search parking lots
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="latitude">degree</param>
        /// <param name="longitude">degree</param>
        /// <param name="radius">meters</param>
        /// <param name="lang"></param>
        /// <returns></returns>
        Task<List<AvailableParkingLotDto>> SearchParkingLotsAsync(string ticket, double latitude, double longitude, int radius, string lang, IList<int> requiredServices = null);

        /// <summary>
        /// Search for available position in a parking lot
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="parkingLotId"></param>
        /// <param name="lang"></param>
        /// <returns></returns>
        Task<OpenEndedParkingPositionSearchResultDto> SearchPositionInAParkingLotAsync(string ticket, long parkingLotId, string lang, IList<int> requiredServices = null);

        /// <summary>
        /// Start parking
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="positionId"></param>
        /// <param name="carId">(optional) -> In case of Start => car id to start parking with</param>
        /// <param name="paymentMode"></param>
        /// <param name="gateIdentification"></param>
        /// <returns></returns>
        Task<ParkingStartResultDto> StartParkingAsync(string ticket, long positionId, long? carId, PaymentMode paymentMode, string gateIdentification = null, IList<int> requiredServices = null);

        /// <summary>
        /// Gets the reservation details
        /// </summary>
        /// <param name="ticket">User ticket</param>
        /// <param name="id">Reservation order Id</param>
        /// <returns></returns>
        Task<OpenEndedReservationDetailsDto> GetReservationDetailsAsync(string ticket, long id);

        /// <summary>
        /// Fetches the summary of a finished open-ended parking by reservation id.
        /// </summary>
        Task<ParkingCompleteResultDto> GetOpenEndedParkingComplitionInfo(string ticket, long id);

        /// <summary>
        /// Get Reservation preview info
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <param name="positionId">Reseravtion Id</param>
        /// <returns></returns>
        Task<ParkingStartResultDto> GetOpenEndedParkingStartInfo(string ticket, long positionId);
    }
}
