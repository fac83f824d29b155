/*
 * Carries the charging process id as a string, not a number.
 */
namespace Talsalia.Messages
{
    public class ShowChargingProcessMessage
    {
        public string ChargingProcessId { get; set; }
    }
}
