/*
 * Moves keyboard focus through the signup form's entries as each one's Completed event fires, so
 * return advances to the next field. With the stored language "hu", last name comes before first
 * name; the email entry is skipped when disabled.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talsalia.ViewModel;
using Talsalia.View.Controls;

namespace Talsalia.View
{
	public partial class SignupDetailsPage : BindableContentPage
	{
		public SignupDetailsPage()
		{
			InitializeComponent();
		}

		void FirstName_Completed(object sender, EventArgs e)
		{
			if (Helpers.Settings.UserLanguage == "hu")
			{
				if (Email.IsEnabled)
				{
					Email.Focus();
				}
				else
				{
					LicensePlate.Focus();
				}
			}
			else
			{
				LastName.Focus();
			}
		}

		void LastName_Completed(object sender, EventArgs e)
		{
			if (Helpers.Settings.UserLanguage == "hu")
			{
				FirstName.Focus();
			}
			else
			{
				if (Email.IsEnabled)
				{
					Email.Focus();
				}
				else
				{
					LicensePlate.Focus();
				}
			}
		}

		void Email_Completed(object sender, EventArgs e)
		{
			LicensePlate.Focus();
		}

		void LicensePlate_Completed(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(PhoneNumber.Text))
			{
				PhoneNumber.Focus();
			}
			else
			{
				// Putting the cursor after any existing text before focusing lets the user keep
				// typing after a prefilled number.
				PhoneNumber.CursorPosition = PhoneNumber.Text.Length;
				PhoneNumber.Focus();
			}
		}

		void PhoneNumber_Completed(object sender, EventArgs e)
		{
			var model = (BindingContext as SignupViewModel);

			// The chain ends at the phone number unless the bound SignupViewModel offers a coupon;
			// any other binding context stops it too.
			if (model is object && model.HasRegistrationCoupon)
			{
				CouponCode.Focus();
			}
		}
	}
}
