using Talsalia.Helpers;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// A service a coupon pays for, shown as the service's icon over its name.
    /// </summary>
    public class CouponServiceTypeRow
    {
        public InvoiceableType ServiceType { get; set; }

        public CouponServiceTypeRow(InvoiceableType serviceType)
        {
            ServiceType = serviceType;
        }

        public string ServiceName => ServiceType.ToDisplayName();

        /// <summary>
        /// The same icons the app uses for these services elsewhere: the lot and street tabs, the
        /// charger filter and the passes.
        /// </summary>
        public string Image
        {
            get
            {
                switch (ServiceType)
                {
                    case InvoiceableType.Charging:
                        return "charge_icon_active.png";
                    case InvoiceableType.StreetParking:
                        return "on_street_active.png";
                    case InvoiceableType.Pass:
                        return "passes_selected.png";
                    default:
                        return "off_street_active.png";
                }
            }
        }
    }
}
