using System;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// A parking lot the user's company lets them book, with the window bookings must fall in.
    /// </summary>
    public class CompanyLotRowModel
    {
        public long ParkingLotId { get; set; }
        public string Name { get; set; }
        public DateTime? EarliestPossibleBookingTime { get; set; }
        public DateTime? LatestPossibleBookingTime { get; set; }

        public CompanyLotRowModel(CompanyParkingLotDto lot)
        {
            ParkingLotId = lot.ParkingLotId;
            Name = lot.Name;
            if (lot.BookingTimeRestriction != null)
            {
                EarliestPossibleBookingTime = lot.BookingTimeRestriction.EarliestPossibleBookingDateTime;
                LatestPossibleBookingTime = lot.BookingTimeRestriction.LatestPossibleBookingDateTime;
            }
        }

        /// <summary>
        /// Set only when the lot sends both ends of its booking window.
        /// </summary>
        public bool HasReservationTimeRestriction => EarliestPossibleBookingTime.HasValue && LatestPossibleBookingTime.HasValue;
    }
}
