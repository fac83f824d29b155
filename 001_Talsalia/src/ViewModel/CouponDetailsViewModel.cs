/*
 * Holds the coupon shown on a detail page and builds a comma-separated list of its parking lot
 * names.
 */
using GalaSoft.MvvmLight;
using Talsalia.Model;
using System;

namespace Talsalia.ViewModel
{
    public class CouponDetailsViewModel : ViewModelBase
    {
        private bool _isBusy;
        private CouponRow _coupon;

        public bool IsBusy
        {
            get => _isBusy;

            private set => Set(() => IsBusy, ref _isBusy, value);
        }

        public CouponRow Coupon
        {
            get => _coupon;

            set => Set(() => Coupon, ref _coupon, value);
        }

        /// <summary>
        /// Requires Init to have set Coupon first. Names A and B give "A, B".
        /// </summary>
        public string ParkingLotRestrictions
        {
            get
            {
                return String.Join(", ", Coupon.ParkingLotNames);
            }
        }

        public void Init(CouponRow coupon)
        {
            // Null is rejected with ArgumentNullException, so Coupon is non-null after Init
            // returns.
            Coupon = coupon ?? throw new ArgumentNullException(nameof(coupon), "Coupon should not be null!");
        }
    }
}
