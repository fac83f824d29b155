/*
 * Numbering starts at 1, so the default value 0 matches no member.
 */
namespace Talsalia.Helpers
{
    public enum TalsaliaNetworkErrors
    {
        NO_INTERNET_CONNECTION = 1,
        SERVER_UNAVAILABLE,
        SERVER_UNDER_MAINTENANCE,
    }
}
