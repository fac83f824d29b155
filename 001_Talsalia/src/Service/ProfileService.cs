/*
 * Wraps the server's registration, phone verification, profile, bank card, coupon and terms
 * endpoints as async calls. Each call builds an absolute URI from the configured server URL and
 * one fixed path, then hands its arguments to a post helper inherited from BaseService. Calls that
 * take plain strings put them in a string dictionary for PostAsync, and calls that take a DTO send
 * it through PostJsonAsync. Only the two registration calls, the password reset and the email
 * check pass addTicket false. Every other call passes true and also puts the ticket into its
 * payload, either as a "ticket" entry or by writing it onto the DTO. No method catches exceptions
 * or inspects the result, so whatever the helpers return or throw reaches the caller unchanged.
 */
using Talsalia.Helpers;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talsalia.Service
{
    public class ProfileService : BaseService, IProfileService
    {
        /// <summary>
        /// Parsed once per instance from Settings.ServerUrl, so constructing the service throws
        /// UriFormatException when that setting is not an absolute URI. Every endpoint path below
        /// starts with "/", so new Uri(_baseUri, path) replaces any path already in the base: a
        /// base ending in /app/ combined with "/rest/register" gives /rest/register on the same
        /// scheme, host and port.
        /// </summary>
        private readonly Uri _baseUri = new Uri(Settings.ServerUrl);

        /// <summary>
        /// Sends the caller's registration DTO as JSON with addTicket false. The OAuth variant
        /// below sends the same DTO type and differs only in its endpoint path.
        /// </summary>
        public async Task<RegistrationResponseDto> RegisterUserAsync(RegistrationRequestDto userData)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/register");
            RegistrationResponseDto result = await PostJsonAsync<RegistrationResponseDto>(requestUri, userData, customContentType: null, addTicket: false);
            return result;
        }

        public async Task<RegistrationResponseDto> RegisterOAuthUserAsync(RegistrationRequestDto userData)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/register2");
            RegistrationResponseDto result = await PostJsonAsync<RegistrationResponseDto>(requestUri, userData, customContentType: null, addTicket: false);
            return result;
        }

        /// <summary>
        /// Sends the ticket and the entered code as two string entries and returns the helper's
        /// deserialized bool directly.
        /// </summary>
        public async Task<bool> ValidatePhoneNumberAsync(string ticket, string code)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/validatePhone");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "code", code }
            };
            bool result = await PostAsync<bool>(requestUri, values, customContentType: null, addTicket: true);
            return result;
        }

        public async Task<bool> RequestNewPhoneVerificationCodeAsync(string ticket)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/requestPhoneVerificationCode");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
            };
            bool result = await PostAsync<bool>(requestUri, values, customContentType: null, addTicket: true);
            return result;
        }

        /// <summary>
        /// The new number goes out under the key "phone", beside the ticket.
        /// </summary>
        public async Task<PhoneNumberChangeResultDto> UpdatePhoneNumberAsync(string ticket, string newPhoneNumber)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/updatePhone");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "phone", newPhoneNumber }
            };
            PhoneNumberChangeResultDto result = await PostAsync<PhoneNumberChangeResultDto>(requestUri, values, customContentType: null, addTicket: true);
            return result;
        }

        public async Task<BankCardRegistrationUrlDto> GetBankcardRegistrationUrlAsync(string ticket)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/bankcard/registration/urls");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
            };
            BankCardRegistrationUrlDto result = await PostAsync<BankCardRegistrationUrlDto>(requestUri, values, customContentType: null, addTicket: true);
            return result;
        }

        /// <summary>
        /// The registration reference is sent under the key "id", not under its parameter name.
        /// </summary>
        public async Task<BankCardRegistrationPollResultDto> CheckBankcardRegistrationStatusAsync(string ticket, string registrationRefId)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/bankcard/registration/poll");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "id", registrationRefId }
            };
            BankCardRegistrationPollResultDto result = await PostAsync<BankCardRegistrationPollResultDto>(requestUri, values, customContentType: null, addTicket: true);
            return result;
        }

        /// <summary>
        /// Keyed only by the email address, with addTicket false and no ticket entry.
        /// </summary>
        public async Task<bool> RequestPasswordResetAsync(string email)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/resetPassword");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "email", email }
            };
            bool result = await PostAsync<bool>(requestUri, values, customContentType: null, addTicket: false);
            return result;
        }

        public async Task<ProfilePersonalDto> GetProfilePersonalAsync(string ticket)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/personal");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
            };
            ProfilePersonalDto result = await PostAsync<ProfilePersonalDto>(requestUri, values, customContentType: null, addTicket: true);
            return result;
        }

        public async Task<ProfilePersonalSaveResponseDto> SaveProfilePersonalAsync(string ticket, ProfilePersonalSaveRequestDto profileData)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/personal/save");
            // Writes the ticket onto the caller's own DTO before sending, so that object still
            // carries the ticket afterwards. A null profileData throws NullReferenceException
            // here, before any request is made.
            profileData.Ticket = ticket;
            ProfilePersonalSaveResponseDto result = await PostJsonAsync<ProfilePersonalSaveResponseDto>(requestUri, profileData, customContentType: null, addTicket: true);
            return result;
        }

        public async Task<ProfilePaymentDto> GetProfilePaymentAsync(string ticket)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/payment");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
            };
            ProfilePaymentDto result = await PostAsync<ProfilePaymentDto>(requestUri, values, customContentType: null, addTicket: true);
            return result;
        }

        public async Task<ProfilePaymentSaveResponseDto> SaveProfilePaymentAsync(string ticket, ProfilePaymentSaveRequestDto paymentData)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/payment/save");
            // Same pattern as the personal save: the caller's payment DTO is modified in place and
            // a null argument throws before posting.
            paymentData.Ticket = ticket;
            ProfilePaymentSaveResponseDto result = await PostJsonAsync<ProfilePaymentSaveResponseDto>(requestUri, paymentData, customContentType: null, addTicket: true);
            return result;
        }

        public async Task<ProfileCarsDto> GetProfileCarsAsync(string ticket)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/cars");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
            };
            ProfileCarsDto result = await PostAsync<ProfileCarsDto>(requestUri, values, customContentType: null, addTicket: true);
            return result;
        }

        public async Task<ProfileCarsSaveResponseDto> SaveProfileCarsAsync(string ticket, ProfileCarsSaveRequestDto carData)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/cars/save");
            // Same in-place ticket assignment as the other save calls; a null carData throws
            // before any request.
            carData.Ticket = ticket;
            ProfileCarsSaveResponseDto result = await PostJsonAsync<ProfileCarsSaveResponseDto>(requestUri, carData, customContentType: null, addTicket: true);
            return result;
        }

        public async Task<DeptPaymentResultDto> PayDebtAsync(string ticket)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/payDept");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
            };
            DeptPaymentResultDto result = await PostAsync<DeptPaymentResultDto>(requestUri, values, customContentType: null, addTicket: true);
            return result;
        }

        public async Task<AddCouponResponseDto> AddCouponAsync(string ticket, string couponCode)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/coupon/add");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
                { "code", couponCode }
            };

            // Passes a null content type and addTicket true positionally, the same values the
            // other calls give as named arguments.
            AddCouponResponseDto response = await PostAsync<AddCouponResponseDto>(requestUri, values, null, true);
            return response;
        }

        public async Task<ProfileCouponsDto> GetProfileCouponsAsync(string ticket)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/coupon/mycoupons");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
            };
            ProfileCouponsDto result = await PostAsync<ProfileCouponsDto>(requestUri, values, customContentType: null, addTicket: true);
            return result;
        }

        /// <summary>
        /// Sends only the email with addTicket false and returns the server's bool as is.
        /// </summary>
        public async Task<bool> IsEmailAddressInUse(string email)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/checkEmailExists");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "email", email }
            };
            bool result = await PostAsync<bool>(requestUri, values, customContentType: null, addTicket: false);
            return result;
        }

        public async Task<RegistrationStatusDto> GetRegistrationStatus(string ticket)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/registrationStatusCheck");
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "ticket", ticket },
            };
            RegistrationStatusDto result = await PostAsync<RegistrationStatusDto>(requestUri, values, customContentType: null, addTicket: true);
            return result;
        }

        public async Task<TermsAcceptResponseDto> AcceptTerms(string ticket, TermsOfUseType[] termsOfUseTypes)
        {
            Uri requestUri = new Uri(_baseUri, "/rest/profile/acceptTerms");
            AcceptTermsRequestDto request = new AcceptTermsRequestDto() { Ticket = ticket };
            // Copies each requested type into the request's Types collection in array order. An
            // empty array posts a request with no types added, and a null array throws
            // NullReferenceException at the foreach before anything is sent.
            foreach (TermsOfUseType type in termsOfUseTypes)
            {
                request.Types.Add(type);
            }
            TermsAcceptResponseDto result = await PostJsonAsync<TermsAcceptResponseDto>(requestUri, request, customContentType: null, addTicket: true);
            return result;
        }
    }
}
