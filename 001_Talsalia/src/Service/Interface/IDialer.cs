/*
 * Abstracts dialing a phone number behind one method that returns a bool result.
 */
namespace Talsalia.Service.Interface
{
    public interface IDialer
    {
        bool Dial(string phoneNumber);
    }
}
