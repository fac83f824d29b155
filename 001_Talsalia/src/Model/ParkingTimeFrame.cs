using System;

namespace Talsalia.Model
{
    /// <summary>
    /// What the map searches for: open-ended parking, or a reservation from StartDate (null for
    /// now) until EndDate or for Duration. It starts as open-ended parking, with an hour kept as
    /// the reservation length for when the user switches to reservations.
    /// </summary>
    public class ParkingTimeFrame
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public TimeSpan? Duration { get; set; }
        public bool IsOpenEndedParking { get; set; }

        public ParkingTimeFrame()
        {
            IsOpenEndedParking = true;
            Duration = TimeSpan.FromMinutes(60);
        }

        /// <summary>
        /// The reservation's length in whole minutes: up to EndDate when one is set, else Duration.
        /// Zero or less means the end is not after the start.
        /// </summary>
        public int GetDurationMins()
        {
            if (EndDate.HasValue)
            {
                return (int)EndDate.Value.Subtract(StartDate ?? DateTime.Now).TotalMinutes;
            }

            return Duration.HasValue ? (int)Duration.Value.TotalMinutes : 0;
        }
    }
}
