/*
 * Declares charger calls keyed by a ticket string: list the chargers for a lot, and start charging
 * on a charger with an optional car. End charging, poll status or fetch completion info by
 * charging process id.
 */
using Talsalia.Service.Dto;
using System.Threading.Tasks;

namespace Talsalia.Service.Interface
{
    public interface IChargerService
    {
        Task<ChargerListResultDto> GetChargers(string ticket, long parkingLotId);

        Task<StartChargingResultDto> StartCharging(string ticket, long chargerId, long? carId, PaymentMode paymentMode);
        Task<EndChargingResultDto> EndCharging(string ticket, long chargingProcessId);

        Task<ChargingProcessStatusResultDto> GetChargingProcessStatus(string ticket, long chargingProcessId);

        Task<ChargingCompleteResultDto> GetChargingProcessComplitionInfo(string ticket, long chargingProcessId);
    }
}
