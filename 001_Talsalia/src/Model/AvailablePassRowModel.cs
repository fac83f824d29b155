using GalaSoft.MvvmLight;
using Talsalia.Helpers;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// A pass on sale at a lot. Price already includes the service fee.
    /// </summary>
    public class AvailablePassRowModel : ObservableObject
    {
        private bool _isSelected;

        public long AvailablePassId { get; set; }
        public PassType PassType { get; set; }
        public float Price { get; set; }
        public PassUsageRestriction? PassUsageRestriction { get; set; }
        public int? UsageRestrictionFromHour { get; set; }
        public int? UsageRestrictionToHour { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(() => IsSelected, ref _isSelected, value); }
        }

        public string Name => PassType.ToDisplayName();

        /// <summary>
        /// Null for a pass usable at any time; "Weekends only", or "Limited hours 8:00-16:00".
        /// </summary>
        public string PassUsageRestrictionText
        {
            get
            {
                if (!PassUsageRestriction.HasValue)
                {
                    return null;
                }

                var text = PassUsageRestriction.Value.ToDisplayName();
                if (PassUsageRestriction.Value == Service.Dto.PassUsageRestriction.Time)
                {
                    text = string.Format("{0} {1}:00-{2}:00", text, UsageRestrictionFromHour, UsageRestrictionToHour);
                }

                return text;
            }
        }
    }
}
