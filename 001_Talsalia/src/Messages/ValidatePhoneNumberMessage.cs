/*
 * Carries only the phone number string to be validated.
 */
namespace Talsalia.Messages
{
    public class ValidatePhoneNumberMessage
    {
        public string PhoneNumber { get; set; }
    }
}
