/*
 * Sends form-value POST requests to the charger endpoints under Settings.ServerUrl. Each request
 * carries the caller's ticket and goes through BaseService.PostAsync with hasUser set to true.
 * GetChargers lists a lot's chargers by lot id, and StartCharging takes one charger's id.
 * EndCharging, GetChargingProcessStatus and GetChargingProcessComplitionInfo all address a
 * charging process by its id. The class keeps no state beyond the base address.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Uri = System.Uri;

namespace Talsalia.Service
{
    /// <summary>
    /// Client for the chargers of a lot and the charging processes started on them. Every call is
    /// user-bound.
    /// </summary>
    public class ChargerService : BaseService, IChargerService
    {
        /// <summary>
        /// Built once per instance from ServerUrl. Because each endpoint path starts with "/",
        /// resolving it against this base replaces any path that ServerUrl may carry and keeps only
        /// its scheme and host.
        /// </summary>
        Uri _baseUri = new Uri(Helpers.Settings.ServerUrl);

        public async Task<ChargerListResultDto> GetChargers(string ticket, long parkingLotId)
        {
            var requestUri = new Uri(_baseUri, "/rest/charger/list");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "parkingLotId", parkingLotId.ToString() },
            };

            return await PostAsync<ChargerListResultDto>(requestUri, values, hasUser: true);
        }

        /// <summary>
        /// The payment mode is sent by enum member name; without a car id the field is omitted.
        /// </summary>
        public async Task<StartChargingResultDto> StartCharging(string ticket, long chargerId, long? carId, PaymentMode paymentMode)
        {
            var requestUri = new Uri(_baseUri, "/rest/charger/start");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "chargerId", chargerId.ToString() },
                { "paymentMode", paymentMode.ToString() },
            };
            // The carId key is added only when there is a value, and the nullable's ToString then
            // gives just the number.
            if (carId.HasValue)
            {
                values.Add("carId", carId.ToString());
            }

            return await PostAsync<StartChargingResultDto>(requestUri, values, hasUser: true);
        }

        public async Task<EndChargingResultDto> EndCharging(string ticket, long chargingProcessId)
        {
            // Stopping uses the process id, not the charger id that started it.
            var requestUri = new Uri(_baseUri, "/rest/charger/stop");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "chargingProcessId", chargingProcessId.ToString() },
            };

            return await PostAsync<EndChargingResultDto>(requestUri, values, hasUser: true);
        }

        public async Task<ChargingProcessStatusResultDto> GetChargingProcessStatus(string ticket, long chargingProcessId)
        {
            var requestUri = new Uri(_baseUri, "/rest/charger/status");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "chargingProcessId", chargingProcessId.ToString() },
            };

            return await PostAsync<ChargingProcessStatusResultDto>(requestUri, values, hasUser: true);
        }

        /// <summary>
        /// This asks the "isChargingEnded" endpoint, a separate endpoint from the "status" one
        /// above, with the same ticket and process id.
        /// </summary>
        public async Task<ChargingCompleteResultDto> GetChargingProcessComplitionInfo(string ticket, long chargingProcessId)
        {
            var requestUri = new Uri(_baseUri, "/rest/charger/isChargingEnded");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "chargingProcessId", chargingProcessId.ToString() },
            };

            return await PostAsync<ChargingCompleteResultDto>(requestUri, values, hasUser: true);
        }
    }
}
