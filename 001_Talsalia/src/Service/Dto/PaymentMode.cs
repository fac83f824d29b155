/*
 * Payment modes for starting charging; Unknown is the zero default.
 */
namespace Talsalia.Service.Dto
{
    public enum PaymentMode
    {
        Unknown = 0,
        Reservation = 1,
        Prepaid = 2,
        Postpaid = 3,
    }
}
