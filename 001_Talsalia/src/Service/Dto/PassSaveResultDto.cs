/*
 * Pass-save result with no fields beyond those of BaseResponseDto.
 */
namespace Talsalia.Service.Dto
{
    public class PassSaveResultDto : BaseResponseDto
    {
        public PassSaveResultDto() : base()
        {
        }
    }
}
