/*
 * Carries no data; subscribers react to the message type alone.
 */
namespace Talsalia.Messages
{
    public class BankCardRegistrationMessage
    {
        public BankCardRegistrationMessage()
        {
        }
    }
}
