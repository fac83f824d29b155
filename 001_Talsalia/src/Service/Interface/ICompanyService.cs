/*
 * Declares company calls that take a ticket: accept an invitation code, fetch reservation setup
 * data, and create a reservation. In that reservation the car, start time and alert minutes are
 * nullable, but the end time is not.
 */
using Talsalia.Service.Dto;
using System;
using System.Threading.Tasks;

namespace Talsalia.Service.Interface
{
    public interface ICompanyService
    {
        Task<CompanyInvitationAcceptResponseDto> AcceptInvitationAsync(string ticket, string code);
        Task<CompanyReservationInitDto> InitReservation(string ticket);
        Task<CompanyReservationResultDto> CreateReservation(string ticket, long lotId, long? carId, DateTime? from, DateTime to, int? alertBeforeMins);
    }
}
