/*
 * An empty subclass: it holds only what BaseResponseDto declares.
 */
namespace Talsalia.Service.Dto
{
    public class StreetParkingEndResultDto : BaseResponseDto
    {
    }
}
