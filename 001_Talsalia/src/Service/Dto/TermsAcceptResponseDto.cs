namespace Talsalia.Service.Dto
{
    /// <summary>
    /// Adds no fields and carries only the common BaseResponseDto members.
    /// </summary>
    public class TermsAcceptResponseDto : BaseResponseDto
    {
    }
}
