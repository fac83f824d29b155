/*
 * Carries only the chosen license plate country code as text.
 */
namespace Talsalia.Messages
{
    public class LicensePlateCountrySelectedMessage
    {
        public string CountryCode { get; set; }
    }
}
