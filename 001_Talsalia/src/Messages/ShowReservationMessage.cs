/*
 * Carries the reservation id as a string, not a number.
 */
namespace Talsalia.Messages
{
    public class ShowReservationMessage
    {
        public string ReservationId { get; set; }
    }
}
