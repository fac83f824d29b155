/*
 * Starting bike parking takes a lot and a payment mode, while stopping takes a reservation id
 * instead; both calls take a slot id.
 */
using Talsalia.Service.Dto;
using System.Threading.Tasks;

namespace Talsalia.Service.Interface
{
    public interface IBikeParkingService
    {
        Task<BikeParkingResultDto> StartBikeParking(string ticket, long parkingLotId, string slotId, PaymentMode paymentMode);
        Task<BikeParkingResultDto> StopBikeParking(string ticket, long reservationId, string slotId);
    }
}
