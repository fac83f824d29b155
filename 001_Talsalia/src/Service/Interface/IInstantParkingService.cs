/*
 * Declares async enable and disable operations for instant parking on one lot; both return the
 * same response type.
 */
using Talsalia.Service.Dto.Instant;
using System.Threading.Tasks;

namespace Talsalia.Service.Interface
{
    public interface IInstantParkingService
    {
        Task<InstantParkingForLotResponseDto> EnableInstantParkingForLot(string ticket, long parkingLotId);

        Task<InstantParkingForLotResponseDto> DisableInstantParkingForLot(string ticket, long parkingLotId);
    }
}
