using Talsalia.Resource;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// One row of an open-ended lot's price list: the estimated price after a number of hours.
    /// </summary>
    public class OpenEndedPricingRowModel
    {
        public int NumberOfHours { get; set; }
        public float EstimatedPrice { get; set; }

        public OpenEndedPricingRowModel()
        {
        }

        public OpenEndedPricingRowModel(OpenEndedPricingRowDto dto) : this()
        {
            NumberOfHours = dto.NumberOfHours;
            EstimatedPrice = dto.EstimatedPrice;
        }

        /// <summary>
        /// "1 hour", "3 hours".
        /// </summary>
        public string NumberOfHoursText => string.Format("{0} {1}", NumberOfHours, NumberOfHours == 1 ? TalsaliaResources.HourText : TalsaliaResources.HoursText);
    }
}
