/*
 * The default value 0 is Successful, so an unset value reads as success.
 */
namespace Talsalia.Service.Dto
{
    public enum BankCardRegistrationResult
    {
        Successful,
        Error,
        InProgress,
    }
}
