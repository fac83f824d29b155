/*
 * Declares async operations to list, add, remove and update a profile's vehicles; every change
 * returns a VehicleSaveResultDto.
 */
using Talsalia.Service.Dto;
using System.Threading.Tasks;

namespace Talsalia.Service.Interface
{
    public interface IVehicleService
    {
        Task<ProfileVehiclesDto> GetVehicles(string ticket);

        Task<VehicleSaveResultDto> AddVehicle(ProfileAddVehicleRequestDto request);

        Task<VehicleSaveResultDto> RemoveVehicle(string ticket, long carId);

        Task<VehicleSaveResultDto> UpdateInstant(string ticket, long carId, bool instant);

        Task<VehicleSaveResultDto> UpdateChargeable(string ticket, long carId, bool chargeable);

        /// <summary>
        /// Unlike the instant and chargeable updates, this takes no flag, only the car id.
        /// </summary>
        Task<VehicleSaveResultDto> UpdateDefault(string ticket, long carId);
    }
}
