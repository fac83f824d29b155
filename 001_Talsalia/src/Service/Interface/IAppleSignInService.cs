/*
 * Declares Apple sign-in: a URL callback check, an async sign-in returning an AppleAccountDto, and
 * a credential-state lookup by user id.
 */
using Talsalia.Service.Dto;
using System.Threading.Tasks;

namespace Talsalia.Service.Interface
{
    public enum AppleSignInCredentialState
    {
        Authorized,
        Revoked,
        NotFound,
        Unknown
    }

    public interface IAppleSignInService
    {
        bool Callback(string url);
        Task<AppleAccountDto> SignInAsync();
        Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);
    }
}
