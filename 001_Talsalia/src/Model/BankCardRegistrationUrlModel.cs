using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// The addresses the bank's card registration page returns to, and the name of the query
    /// parameter that carries the registration's id.
    /// </summary>
    public class BankCardRegistrationUrlModel
    {
        public string SuccessUrl { get; set; }
        public string FailUrl { get; set; }
        public string AbortUrl { get; set; }
        public string IdParameter { get; set; }

        public BankCardRegistrationUrlModel(BankCardRegistrationUrlDto dto)
        {
            SuccessUrl = dto.SuccessUrl;
            FailUrl = dto.FailUrl;
            AbortUrl = dto.AbortUrl;
            IdParameter = dto.IdParameter;
        }
    }
}
