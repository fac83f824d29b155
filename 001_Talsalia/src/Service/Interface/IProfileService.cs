using System.Threading.Tasks;
using Talsalia.Service.Dto;

namespace Talsalia.Service.Interface
{
    /// <summary>
    /// Registration, verification, payment and profile data. Known failures come back as result
    /// codes, unusual ones as exceptions.
    /// </summary>
    public interface IProfileService
    {
        /// <summary>
        /// Registers the user in the Talsalia platform
        /// Note that it will throw Connectivity exception if connection error happens.
        /// Also will throw TalsaliaConnectivityServiceUnavailable if the server endpoint for this
        /// route is not acceptable, or an HTTP error code is received.
        /// Also will throw TalsaliaServerResponseException is the response was not ok
        /// In the normal situations, if we know what the error is we return the error code
        /// otherwise, if the error is unusual we throw an exception
        /// </summary>
        /// <param name="userData"></param>
        /// <returns></returns>
        Task<RegistrationResponseDto> RegisterUserAsync(RegistrationRequestDto userData);

        /// <summary>
        /// Registers the OAuth user in the Talsalia platform
        /// SMS will not be sent if verify phone number is selected
        /// </summary>
        /// <param name="userData">Register form data</param>
        /// <returns></returns>
        Task<RegistrationResponseDto> RegisterOAuthUserAsync(RegistrationRequestDto userData);

        /// <summary>
        /// Sends a request to validate the phone number
        /// Note that it will throw Connectivity exception if connection error happens.
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<bool> ValidatePhoneNumberAsync(string ticket, string code);

        /// <summary>
        /// Requests to change the phone number
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="newPhoneNumber"></param>
        /// <returns></returns>
        Task<PhoneNumberChangeResultDto> UpdatePhoneNumberAsync(string ticket, string newPhoneNumber);

        /// <summary>
        /// Requests a new phone validation code
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        Task<bool> RequestNewPhoneVerificationCodeAsync(string ticket);
        /// <summary>
        /// Card registration runs outside the app. Poll CheckBankcardRegistrationStatusAsync with
        /// the returned reference id to learn the result.
        /// </summary>
        Task<BankCardRegistrationUrlDto> GetBankcardRegistrationUrlAsync(string ticket);
        Task<BankCardRegistrationPollResultDto> CheckBankcardRegistrationStatusAsync(string ticket, string registrationRefId);
        /// <summary>
        /// Needs only the email address, so it can be used before the user is signed in.
        /// </summary>
        Task<bool> RequestPasswordResetAsync(string email);
        Task<ProfilePersonalDto> GetProfilePersonalAsync(string ticket);
        Task<ProfilePersonalSaveResponseDto> SaveProfilePersonalAsync(string ticket, ProfilePersonalSaveRequestDto profileData);
        Task<ProfilePaymentDto> GetProfilePaymentAsync(string ticket);
        Task<ProfilePaymentSaveResponseDto> SaveProfilePaymentAsync(string ticket, ProfilePaymentSaveRequestDto paymentData);
        Task<ProfileCarsDto> GetProfileCarsAsync(string ticket);
        Task<ProfileCarsSaveResponseDto> SaveProfileCarsAsync(string ticket, ProfileCarsSaveRequestDto carData);
        /// <summary>
        /// Settles the user's outstanding debt.
        /// </summary>
        Task<DeptPaymentResultDto> PayDebtAsync(string ticket);
        Task<AddCouponResponseDto> AddCouponAsync(string ticket, string couponCode);
        Task<ProfileCouponsDto> GetProfileCouponsAsync(string ticket);
        /// <summary>
        /// Check this before registering, to catch an email address that is already in use.
        /// </summary>
        Task<bool> IsEmailAddressInUse(string email);

        /// <summary>
        /// Gets the registration status
        /// Note that it will throw Connectivity exception if connection error happens.
        /// Also it will throw an Exception() with operationStatus otherwise
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <returns></returns>
        Task<RegistrationStatusDto> GetRegistrationStatus(string ticket);

        /// <summary>
        /// Accept terms of use
        /// Note that it will throw Connectivity exception if connection error happens.
        /// Also it will throw an Exception() with operationStatus otherwise
        /// </summary>
        /// <param name="ticket">Ticket</param>
        /// <param name="termsOfUseTypes">List of accepted terms of uses</param>
        /// <returns></returns>
        Task<TermsAcceptResponseDto> AcceptTerms(string ticket, TermsOfUseType[] termsOfUseTypes);
    }
}
