/*
 * Extending a reservation replies with only the fields of BaseResponseDto.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ExtendReservationResultDto : BaseResponseDto
    {
    }
}
