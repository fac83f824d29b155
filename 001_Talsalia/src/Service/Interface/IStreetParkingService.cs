using System;
using System.Threading.Tasks;
using Talsalia.Service.Dto;

namespace Talsalia.Service.Interface
{
    /// <summary>
    /// Street parking is priced by zone code and can be renewed, restarted and set to notify the
    /// user while it runs.
    /// </summary>
    public interface IStreetParkingService
    {
        /// <summary>
        /// Searches for parking zones around the given coordinates
        /// Note that it will throw Connectivity exception if connection error happens.
        /// </summary>
        /// <param name="latitude">Latitude</param>
        /// <param name="longitude">Longitude</param>
        /// <returns></returns>
        Task<StreetParkingSearchResultDto> SearchParkingZonesAsync(double latitude, double longitude);

        /// <summary>
        /// Gets the parking zone's general info
        /// Note that it will throw Connectivity exception if connection error happens.
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="zoneCode"></param>
        /// <param name="carType">Car type</param>
        Task<StreetParkingZoneInfoResultDto> GetParkingZoneProfileAsync(string ticket, string zoneCode, CarType? carType = null);

        /// <summary>
        /// Get the details of a street parking
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="streetParkingId"></param>
        /// <returns></returns>
        Task<StreetParkingDetailsDto> GetStreetParkingDetailsAsync(string ticket, long streetParkingId);

        /// <summary>
        /// Gets the current price for the street parking
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="streetParkingId"></param>
        /// <returns></returns>
        Task<StreetParkingPriceResultDto> GetCurrentPriceAsync(string ticket, long streetParkingId);

        /// <summary>
        /// Starts a street parking
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="zoneCode"></param>
        /// <param name="renew"></param>
        /// <param name="renewNextDay"></param>
        /// <param name="carId"></param>
        /// <param name="paymentMode">Payment mode</param>
        /// <param name="ongoingNotificationMinutes"></param>
        /// <param name="ongoingNotificationDate"></param>
        Task<StreetParkingStartResultDto> StartParkingAsync(string ticket, string zoneCode, bool renew, bool renewNextDay, long? carId, PaymentMode paymentMode, int? ongoingNotificationMinutes, DateTime? ongoingNotificationDate);

        /// <summary>
        /// Ends a street parking
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="streetParkingId"></param>
        Task<StreetParkingEndResultDto> EndParkingAsync(string ticket, long streetParkingId);

        /// <summary>
        /// Saves the renewal status
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="streetParkingId"></param>
        /// <param name="renew"></param>
        /// <param name="renewNextDay"></param>
        Task<StreetParkingRenewalResultDto> SaveRenewalAsync(string ticket, long streetParkingId, bool renew, bool renewNextDay);

        /// <summary>
        /// Restarts the street parking
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="streetParkingId"></param>
        Task<StreetParkingStartResultDto> RestartParkingAsync(string ticket, long streetParkingId);

        /// <summary>
        /// Disables the ongoing notification
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="streetParkingId"></param>
        Task<StreetParkingDisableNotificationResultDto> DisableNotificationAsync(string ticket, long streetParkingId);

        /// <summary>
        /// Postpones the notification for some minutes later
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="streetParkingId"></param>
        /// <param name="postponeByMinutes"></param>
        Task<StreetParkingNotificationPostponeResultDto> PostponeNotificationAsync(string ticket, long streetParkingId, int postponeByMinutes);
    }
}
