/*
 * Response carrying only the success flag and error code inherited from BaseResponseDto.
 */
namespace Talsalia.Service.Dto
{
    public class AddCouponResponseDto : BaseResponseDto
    {
    }
}
