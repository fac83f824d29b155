/*
 * Declares no members of its own beyond those of BaseResponseDto.
 */
namespace Talsalia.Service.Dto
{
    public class StreetParkingRenewalResultDto : BaseResponseDto
    {
    }
}
