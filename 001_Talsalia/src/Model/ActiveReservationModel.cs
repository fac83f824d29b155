using System;
using Talsalia.Helpers;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// The reservation in progress. A booked reservation counts down to its planned start and a
    /// started one to its planned end; an open-ended parking counts up from its start.
    /// </summary>
    public class ActiveReservationModel : ActiveProcessModel
    {
        public long ReservationId { get; set; }
        public long? PassId { get; set; }
        public CarType CarType { get; set; }
        public DateTime EventDate { get; set; }
        public bool IsOpenEnded { get; set; }

        public override void Update()
        {
            var now = DateTime.Now;
            TimeText = IsOpenEnded
                ? DateDiffFormatter.FormatDateDiff(EventDate, now)
                : DateDiffFormatter.FormatDateDiff(now, EventDate);
        }
    }
}
