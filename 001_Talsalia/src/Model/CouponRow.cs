using System;
using System.Collections.Generic;
using System.Linq;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// One coupon in the coupon list and on its details page, copied from a CouponDto.
    /// </summary>
    public class CouponRow
    {
        public string Code { get; set; }
        public float Value { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public List<string> ParkingLotNames { get; set; }
        public List<CouponServiceTypeRow> ServiceTypes { get; set; }

        public CouponRow()
        {
            ParkingLotNames = new List<string>();
            ServiceTypes = new List<CouponServiceTypeRow>();
        }

        public CouponRow(CouponDto coupon) : this()
        {
            LoadFormDto(coupon);
        }

        /// <summary>
        /// A coupon that names no parking lot is valid at every lot.
        /// </summary>
        public bool HasParkingLotRestriction => ParkingLotNames.Count > 0;

        /// <summary>
        /// A coupon that names no service type pays for every service.
        /// </summary>
        public bool HasServiceRestriction => ServiceTypes.Count > 0;

        public void LoadFormDto(CouponDto coupon)
        {
            Code = coupon.Code;
            Value = coupon.Value;
            ValidFrom = coupon.ValidFrom;
            ValidTo = coupon.ValidTo;
            ParkingLotNames = coupon.ParkingLotNames?.ToList() ?? new List<string>();
            ServiceTypes = (coupon.ServiceTypes ?? new List<InvoiceableType>()).Select(t => new CouponServiceTypeRow(t)).ToList();
        }
    }
}
