using System;
using Talsalia.Helpers;

namespace Talsalia.Model
{
    /// <summary>
    /// The charging in progress, counting up from its start.
    /// </summary>
    public class ActiveChargingModel : ActiveProcessModel
    {
        public long ChargingProcessId { get; set; }
        public DateTime StartDate { get; set; }

        public override void Update()
        {
            TimeText = DateDiffFormatter.FormatDateDiff(StartDate, DateTime.Now);
        }
    }
}
