/*
 * Accepting a guest reservation replies with only the fields of BaseResponseDto.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class GuestReservationAcceptResultDto : BaseResponseDto
    {

    }
}
