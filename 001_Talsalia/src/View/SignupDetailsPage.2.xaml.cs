/*
 * Chains the signup form's entries so that finishing one hands focus to the next, through
 * SwitchFocus, which receives both the current and the next control; the phone number's next step
 * depends on the bound view model.
 */
using System;

using GalaSoft.MvvmLight.Helpers;

using Talsalia.ViewModel;

using Xamarin.Forms;

namespace Talsalia.View
{
    public partial class SignupDetailsPage : BindableContentPage
    {
        public SignupDetailsPage()
        {
            InitializeComponent();
        }

        private void ScrollToElement(VisualElement element)
        {
            // Animates the scroll so the element's top lines up with the top of the scroll view.
            this.SignupScrollView.ScrollToAsync(element, ScrollToPosition.Start, true);
        }

        private void FirstName_Completed(object sender, EventArgs e)
        {
            this.SwitchFocus(this.FirstName, this.LastName);
        }

        private void LastName_Completed(object sender, EventArgs e)
        {
            this.SwitchFocus(this.LastName, this.Email);
        }

        private void Email_Completed(object sender, EventArgs e)
        {
            this.SwitchFocus(this.Email, this.WithVehicle);
        }

        private void LicensePlate_Completed(object sender, EventArgs e)
        {
            this.SwitchFocus(this.LicensePlate, this.IsInstantParkingEnabled);
        }

        private void PhoneNumber_Completed(object sender, EventArgs e)
        {
            // The coupon code is the next stop only when the view model shows it; otherwise the
            // phone number is the last field and just drops focus.
            if ((this.BindingContext as SignupVM).CouponCodeVisible)
                this.SwitchFocus(this.PhoneNumber, this.CouponCode);
            else
                this.PhoneNumber.Unfocus();
        }
    }
}
