using System.Threading.Tasks;
using Talsalia.Service.Dto;

namespace Talsalia.Service.Interface
{
    /// <summary>
    /// Contract for every sign-in path. Each call reaches the server, so callers must be ready for
    /// a connectivity exception as well as a failed result.
    /// </summary>
    public interface ICredentialService
    {
        /// <summary>
        /// Performs an automatic login using the saved credentials.
        /// Note that it will throw Connectivity exception if connection error happens.
        /// </summary>
        /// <returns></returns>
        Task<AuthResultDto> AutoLoginAsync();

        /// <summary>
        /// Performs a login of username/password
        /// Note that it will throw Connectivity exception if connection error happens. 
        /// </summary>
        /// <param name="userName">Username</param>
        /// <param name="password">Password</param>
        /// <returns></returns>
        Task<AuthResultDto> LoginAsync(string userName, string password);

        /// <summary>
        /// Performs a facebook authentication with the provided facebook user id
        /// Note that it will throw Connectivity exception if connection error happens.
        /// </summary>
        /// <param name="userId">Facebook user id</param>
        /// <returns></returns>
        Task<AuthResultDto> FacebookLoginAsync(string userId);

        /// <summary>
        /// Performs an apple authentication
        /// Note that it will throw Connectivity exception if connection error happens.
        /// </summary>
        /// <param name="userId">Apple user id</param>
        /// <param name="accessToken">Apple access token</param>
        /// <param name="autoLogin">Weather auto login or not</param>
        /// <returns></returns>
        Task<AuthResultDto> AppleLoginAsync(string userId, string accessToken, bool autoLogin);

        /// <summary>
        /// Checks the validity of the ticket and prolongs its expiry time
        /// Note that it will throw Connectivity exception if connection error happens. 
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <returns></returns>
        Task<bool> IsValidTicketAsync(string ticket);

        /// <summary>
        /// Checks the validity of the accessToken and prolongs its expiry time
        /// Note that it will throw Connectivity exception if connection error happens. 
        /// </summary>
        /// <param name="providerId">1 -> Facebook , 2 -> Google</param>
        /// <param name="userId"></param>
        /// <param name="accessToken">Access token</param>
        /// <returns></returns>
        Task<bool> IsValidAccessTokenAsync(string providerId, string userId, string accessToken);
    }
}
