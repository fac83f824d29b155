/*
 * Two flags reporting phone validation and bank card state at login.
 */
namespace Talsalia.Messages
{
    public class LoginMessage
    {
        public bool IsPhoneValidated { get; set; }
        public bool HasValidOrPendingBankCard { get; set; }
    }
}
