/*
 * Holds one coupon for a details page: Init sets it and rejects null, and ParkingLotRestrictions
 * joins the coupon's parking lot names with a comma and a space.
 */
using System;
using GalaSoft.MvvmLight;
using Talsalia.Model;

namespace Talsalia.ViewModel
{
    public class SettingsCouponDetailsViewModel : ViewModelBase
    {
        #region fields

        private bool _isBusy;
        private CouponRow _coupon;
        #endregion

        #region Property Getter/Setter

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
        /// Reads Coupon directly, so Init must have run first. Names A and B give "A, B", and an
        /// empty list gives an empty string.
        /// </summary>
        public string ParkingLotRestrictions
        {
            get => String.Join(", ", Coupon.ParkingLotNames);
        }

        #endregion

        #region Constructor
        public SettingsCouponDetailsViewModel()
        {
        }

        public void Init(CouponRow coupon)
        {
            Coupon = coupon ?? throw new ArgumentNullException(nameof(coupon), "Coupon should not be null!");
        }
        #endregion
    }
}
