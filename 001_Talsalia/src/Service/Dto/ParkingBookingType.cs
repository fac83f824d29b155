/*
 * Names three parking booking kinds: one reservation and two pass variants.
 */
namespace Talsalia.Service.Dto
{
    public enum ParkingBookingType
    {
        RESERVATION,
        PASS_DAILY,
        PASS_INTERVAL
    }
}
