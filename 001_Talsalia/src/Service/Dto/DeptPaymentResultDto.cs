/*
 * Adds no members to BaseResponseDto; it only gives this reply its own type.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class DeptPaymentResultDto : BaseResponseDto
    {
    }
}
