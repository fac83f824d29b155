using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talsalia.Service.Dto;

namespace Talsalia.Service.Interface
{
    /// <summary>
    /// Passes are bought for a parking lot and later used to open its gates.
    /// </summary>
    public interface IPassService
    {
        /// <summary>
        /// Gets the pinned passes of a user
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <returns></returns>
        Task<List<PassDto>> GetPinnedPassesAsync(string ticket);

        /// <summary>
        /// Saves the pass's icon
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        Task<PassSaveResultDto> SavePassIcon(string ticket, long passId, PassIcon icon);

        /// <summary>
        /// Saves the pass's pinned status
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="isPinned"></param>
        /// <returns></returns>
        Task<PassSaveResultDto> SavePassPinned(string ticket, long passId, bool isPinned);

        /// <summary>
        /// Opens barrier
        /// Note that it will throw connectivity exception if there is a problem on the phone
        /// Also will throw TalsaliaConnectivityServiceUnavailable if the server endpoint for this
        /// route is not acceptable, or an HTTP error code is received
        /// Also will throw TalsaliaServerResponseException is the response was not ok
        /// In the normal situations, if we know what the error is we return the error code
        /// otherwise, if the error is unusual we throw an exception
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <param name="passId">Pass Id</param>
        /// <param name="carId">Car Id</param>
        /// <param name="gateIdentification">Gate Id</param>
        /// <returns></returns>
        Task<PassOpenGateResultDto> OpenGateAsync(string ticket, long passId, long? carId = null, string gateIdentification = null);

        /// <summary>
        /// Gets the available passes for the selected parking lot
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <param name="parkingLotId">Parking Lot identifier</param>
        Task<List<AvailablePassDto>> GetAvailablePasses(string ticket, long parkingLotId);

        /// <summary>
        /// Buy a pass
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <param name="availablePassId">Available pass Id</param>
        /// <param name="paymentMode">Payment mode Id</param>
        /// <param name="startDate">Pass's start date</param>
        Task<BuyPassResultDto> BuyPass(string ticket, long availablePassId, PaymentMode paymentMode, DateTime? startDate = null);

        /// <summary>
        /// Get the pass reservation details
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <param name="reservationId">Reservation Id</param>
        Task<PassReservationDetailsDto> GetReservationDetails(string ticket, long reservationId);
        
        /// <summary>
        /// Get Pass preview info
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <param name="passId">Pass Id</param>
        /// <returns></returns>
        Task<PassOpenGateResultDto> GetPassParkingStartInfo(string ticket, long passId);

        /// <summary>
        /// Summary of a finished pass parking, looked up by reservation id, not by pass id.
        /// </summary>
        Task<ParkingCompleteResultDto> GetPassParkingComplitionInfo(string ticket, long reseravtionId);
    }
}
