/*
 * Declares async lookups of a user's past and current activities, both returning the same activity
 * DTO.
 */
using Talsalia.Service.Dto.UserActivity;
using System.Threading.Tasks;

namespace Talsalia.Service.Interface
{
    public interface IUserActivityService
    {
        Task<UserActivityDto> GetUserHistory(string ticket);

        Task<UserActivityDto> GetUserCurrentActivities(string ticket);
    }
}
