/*
 * Declares no members; it holds only what BaseResponseDto declares.
 */
namespace Talsalia.Service.Dto
{
    public class StreetParkingDisableNotificationResultDto : BaseResponseDto
    {
    }
}
