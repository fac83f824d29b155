/*
 * Two independent flags; both default to false when left unset.
 */
namespace Talsalia.Messages
{
    public class CompleteRegistrationMessage
    {
        public bool SkipPhoneNumberCheck { get; set; }
        public bool SkipBankCardRegistration { get; set; }
    }
}
