/*
 * Drives four one-digit entry boxes: each text change trims its box to one character, strips
 * non-digits and moves focus to the next box once it is filled. The hardware back button is
 * intercepted to ask for confirmation. On acceptance the modal page is popped and a
 * CompleteRegistration message is sent with both the phone-number check and bank-card registration
 * flagged as skipped.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Talsalia.Resource;
using Talsalia.Service.Interface;
using Talsalia.ViewModel;
using System.Text.RegularExpressions;

namespace Talsalia.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VerifyMobilePage : ContentPage
    {
        /// <summary>
        /// Each entry box holds exactly one character.
        /// </summary>
        private const int MAX_LENGTH = 1;

        public VerifyMobilePage ()
		{
			InitializeComponent ();
		}

        void Char01TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckLengthAndGoToNext(sender as Entry, MAX_LENGTH, Char02);
        }

        void Char02TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckLengthAndGoToNext(sender as Entry, MAX_LENGTH, Char03);
        }

        void Char03TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckLengthAndGoToNext(sender as Entry, MAX_LENGTH, Char04);
        }

        void Char04TextChanged(object sender, TextChangedEventArgs e)
        {
            // The last box passes no next entry, so filling it leaves focus where it is.
            CheckLengthAndGoToNext(sender as Entry, MAX_LENGTH);
        }

        /// <summary>
        /// Matches any non-digit character, so replacing matches with an empty string keeps only
        /// digits.
        /// </summary>
        static Regex _digitsOnlyRegepx = new Regex(@"[^\d]");

        void CheckLengthAndGoToNext(Entry currentEntry, int expectedLength, Entry nextEntry = null)
        {
            string newValue = currentEntry.Text;
            // On overflow the newest character is dropped and the earlier one kept: "5" followed
            // by typing "7" gives "57", trimmed back to "5".
            if (newValue.Length > expectedLength)
            {
                newValue = newValue.Remove(newValue.Length - 1);
            }

            newValue = _digitsOnlyRegepx.Replace(newValue, "");
            // Assigning Text raises TextChanged again; the second pass finds nothing to change, so
            // the recursion stops after one round.
            if (currentEntry.Text != newValue)
            {
                currentEntry.Text = newValue;
            }

            // Focus advances only when the box holds one digit, so a rejected letter or a deletion
            // keeps focus in place.
            if (newValue.Length == expectedLength && nextEntry != null)
            {
                nextEntry.Focus();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            var dialogService = SimpleIoc.Default.GetInstance<IDialogService>();
            var navigationService = SimpleIoc.Default.GetInstance<Talsalia.Service.Interface.INavigationService>();

            var result = dialogService.ShowMessage(
                TalsaliaResources.ConfirmSkipPhoneValidationText
                , TalsaliaResources.ConfirmationText
                , TalsaliaResources.SkipButtonText
                , TalsaliaResources.CancelButtonText
                , (confirm) => { }
            );
            // The continuation runs on the captured UI context, so popping the page and sending
            // the message happen on the UI thread.
            result.ContinueWith(async (task) => {
                if (task.Result == true)
                {
                    await navigationService.PopModalAsync();

                    var msg = new Messages.CompleteRegistrationMessage()
                    {
                        SkipBankCardRegistration = true
                        ,
                        SkipPhoneNumberCheck = true
                    };
                    MessagingCenter.Send(msg, "CompleteRegistration");
                }
            } , TaskScheduler.FromCurrentSynchronizationContext());

            // Returning true cancels the default back navigation; the page leaves only through the
            // confirmed branch above.
            return true;
        }
    }
}
