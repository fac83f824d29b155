/*
 * Saving instant parking replies with only the fields of BaseResponseDto.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class InstantParkingSaveResponseDto : BaseResponseDto
    {
    }
}
