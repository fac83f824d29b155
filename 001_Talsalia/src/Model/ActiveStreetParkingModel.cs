using System;
using Talsalia.Helpers;
using Talsalia.Resource;

namespace Talsalia.Model
{
    /// <summary>
    /// The street parking in progress. One started for later counts down to its start, as the
    /// ongoing street parking page does, and then counts up from it.
    /// </summary>
    public class ActiveStreetParkingModel : ActiveProcessModel
    {
        public long StreetParkingId { get; set; }
        public DateTime StartDate { get; set; }

        public override void Update()
        {
            var now = DateTime.Now;
            if (StartDate > now)
            {
                Title = TalsaliaResources.TimeUntilTheStartOfParking;
                TimeText = DateDiffFormatter.FormatDateDiff(now, StartDate);
            }
            else
            {
                Title = TalsaliaResources.ElapsedParkingTime;
                TimeText = DateDiffFormatter.FormatDateDiff(StartDate, now);
            }
        }
    }
}
