/*
 * Holds the user's own coupon code, how many users signed up with it, the invitation terms and the
 * coupons received, loaded once from a ProfileCouponsDto. Two texts are derived from these values.
 * The setters of the values they read also raise a change notice for the derived text, so a bound
 * label follows along.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using Talsalia.Resource;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// The user's own coupon code, the invitation terms and the coupons received.
    /// </summary>
    public class ProfileCouponsModel : ObservableObject
    {
        private string _myCouponCode;
        private int _usersRegisteredWithMyCoupon;
        private int _invitationCouponAmount;
        private bool _isParkingRequired;
        private ObservableCollection<CouponRow> _myCoupons;

        public string MyCouponCode
        {
            get { return _myCouponCode; }
            set { Set(() => MyCouponCode, ref _myCouponCode, value); }
        }

        public int UsersRegisteredWithMyCoupon
        {
            get { return _usersRegisteredWithMyCoupon; }
            set
            {
                // Set returns true only when the value changed, so the text's notice is raised
                // only then.
                if (Set(() => UsersRegisteredWithMyCoupon, ref _usersRegisteredWithMyCoupon, value))
                {
                    RaisePropertyChanged(() => UsersRegisteredWithYourCouponText);
                }
            }
        }

        /// <summary>
        /// The amount in Ft that a friend who signs up with the code receives.
        /// </summary>
        public int InvitationCouponAmount
        {
            get { return _invitationCouponAmount; }
            set { Set(() => InvitationCouponAmount, ref _invitationCouponAmount, value); }
        }

        /// <summary>
        /// When set, the invitation counts only after the friend's first parking.
        /// </summary>
        public bool IsParkingRequired
        {
            get { return _isParkingRequired; }
            set
            {
                // CouponHowItWorks reads only this flag, so this is the one place its notice is
                // needed.
                if (Set(() => IsParkingRequired, ref _isParkingRequired, value))
                {
                    RaisePropertyChanged(() => CouponHowItWorks);
                }
            }
        }

        public ObservableCollection<CouponRow> MyCoupons
        {
            get { return _myCoupons; }
            set { Set(() => MyCoupons, ref _myCoupons, value); }
        }

        public string CouponHowItWorks => IsParkingRequired
            ? TalsaliaResources.SettingsCouponHowItWorksWithParking
            : TalsaliaResources.SettingsCouponHowItWorks;

        /// <summary>
        /// Example: with 3 registrations the text is the label, a colon and 3. With 0 or fewer, the
        /// separate no-user text is shown instead.
        /// </summary>
        public string UsersRegisteredWithYourCouponText => UsersRegisteredWithMyCoupon > 0
            ? string.Format("{0}: {1}", TalsaliaResources.UsersRegisteredWithYourCouponLabelText, UsersRegisteredWithMyCoupon)
            : TalsaliaResources.NoUserRegisteredWithYourCouponLabelText;

        public ProfileCouponsModel()
        {
            // The backing field is set directly, so no notice is raised; the list exists even when
            // the DTO has no coupons.
            _myCoupons = new ObservableCollection<CouponRow>();
        }

        public ProfileCouponsModel(ProfileCouponsDto coupons) : this()
        {
            LoadFormDto(coupons);
        }

        /// <summary>
        /// Private, so only the DTO constructor fills the model. Coupons are appended to the
        /// existing list, not swapped in as a new one.
        /// </summary>
        private void LoadFormDto(ProfileCouponsDto coupons)
        {
            MyCouponCode = coupons.MyCouponCode;
            UsersRegisteredWithMyCoupon = coupons.UsersRegisteredWithMyCoupon;
            InvitationCouponAmount = coupons.InvitationCouponAmount;
            IsParkingRequired = coupons.IsParkingRequired;

            // A null coupon list simply leaves MyCoupons empty.
            if (coupons.MyCoupons != null)
            {
                // Earliest expiry first, as the coupon screen lists them after adding one.
                foreach (var coupon in coupons.MyCoupons.OrderBy(c => c.ValidTo))
                {
                    // OrderBy is stable, so coupons that expire at the same time keep the order
                    // the server sent them in.
                    MyCoupons.Add(new CouponRow(coupon));
                }
            }
        }
    }
}
