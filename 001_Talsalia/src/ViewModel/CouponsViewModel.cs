/*
 * Backs the coupon screen: it holds the user's coupon list and own invitation code, and exposes
 * commands to redeem a new code, share or copy the own code, open help, and open a coupon's
 * details. Every action shares one IsBusy flag. Each action returns early when the flag is set,
 * sets it for its own duration and clears it in finally, and the flag also feeds the canExecute of
 * the bound commands. Redeeming a code calls the profile service, then clears MyCoupons and
 * reloads it from the server sorted by expiry. Failures are reported to crash tracking, and only
 * redeeming shows an error dialog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmHelpers.Commands;
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Xamarin.Essentials;
using IDialogService = GalaSoft.MvvmLight.Views.IDialogService;

namespace Talsalia.ViewModel
{
    public class CouponsViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IProfileService _profileService;
        private readonly IDialogService _dialogService;
        private readonly IToastService _toastService;

        /// <summary>
        /// Shared guard for every action here; it is written only through IsBusy so that the
        /// command states get refreshed.
        /// </summary>
        private bool _isBusy;

        public ICommand AddNewCouponCommand { get; }
        public ICommand ShareCouponCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand CopyCouponCommand { get; }
        public ICommand SelectCouponCommand { get; }

        public CouponsViewModel(
            INavigationService navigationService,
            IProfileService profileService,
            IDialogService dialogService,
            IToastService toastService)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _dialogService = dialogService;
            _toastService = toastService;

            // The canExecute lambdas read IsBusy each time they are queried, so the UI
            // re-evaluates them only when the IsBusy setter raises the change.
            AddNewCouponCommand = new AsyncCommand(AddNewCouponAction, canExecute: (o) => !IsBusy);
            ShareCouponCommand = new AsyncCommand(ShareCouponAction, canExecute: (o) => !IsBusy);
            CopyCouponCommand = new AsyncCommand(CopyCouponAction, canExecute: (o) => !IsBusy);
            HelpCommand = new AsyncCommand(HelpAction, canExecute: (o) => !IsBusy);
            // SelectCouponCommand has no canExecute, so its action relies solely on the IsBusy
            // check inside it.
            SelectCouponCommand = new AsyncCommand<CouponRow>(SelectCouponAction);
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // Set returns true only when the value actually changes, so a redundant assignment
                // such as false to false raises no command refresh.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    AddNewCouponCommand.RaiseCanExecuteChangedOnCommand();
                    ShareCouponCommand.RaiseCanExecuteChangedOnCommand();
                    HelpCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        private ProfileCouponsModel _couponData;
        public ProfileCouponsModel CouponData
        {
            get
            {
                return _couponData;
            }
            set
            {
                // HasCoupon is derived from CouponData, so the binding must be told it changed
                // whenever the model instance is replaced.
                if (Set(() => CouponData, ref _couponData, value))
                {
                    RaisePropertyChanged(() => HasCoupon);
                }
            }
        }

        private string _newCouponCode;
        public string NewCouponCode
        {
            get
            {
                return _newCouponCode;
            }
            set
            {
                Set(() => NewCouponCode, ref _newCouponCode, value);
            }
        }

        /// <summary>
        /// True only when a model is loaded and holds at least one coupon; a null CouponData or an
        /// empty MyCoupons gives false.
        /// </summary>
        public bool HasCoupon
        {
            get
            {
                if (CouponData != null && CouponData.MyCoupons.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        private async Task AddNewCouponAction()
        {
            // The event is tracked before the busy check, so ignored taps are still counted.
            Analytics.TrackEvent(AppCenterMessages.SettingsCouponAdd);
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // A blank or whitespace-only code skips the server call silently, with no dialog.
                if (!string.IsNullOrWhiteSpace(NewCouponCode))
                {
                    AddCouponResponseDto result = await _profileService.AddCouponAsync(Settings.SessionTicket, NewCouponCode);
                    if (result.IsSuccessful)
                    {
                        await _dialogService.ShowMessage(TalsaliaResources.AddCouponSuccessMessage, TalsaliaResources.InformationText);

                        // Clearing the input after a success lets the user type another code
                        // without first deleting the one just redeemed.
                        NewCouponCode = string.Empty;

                        // The list is emptied and rebuilt in place rather than replaced, so the
                        // same bound collection instance is kept. Coupons are re-added in
                        // ascending ValidTo order, so the one expiring soonest comes first.
                        CouponData.MyCoupons.Clear();
                        ProfileCouponsDto coupons = await _profileService.GetProfileCouponsAsync(Settings.SessionTicket);
                        if (coupons != null && coupons.MyCoupons != null)
                        {
                            foreach (var coupon in coupons.MyCoupons.OrderBy(c => c.ValidTo))
                            {
                                CouponData.MyCoupons.Add(new CouponRow(coupon));
                            }

                            // Changing the collection's contents does not go through the
                            // CouponData setter, so HasCoupon has to be raised by hand here.
                            RaisePropertyChanged(() => HasCoupon);
                        }
                    }
                    else
                    {
                        // The server's error code is mapped to a localized message; the empty
                        // callback means closing the dialog triggers nothing further.
                        await _dialogService.ShowError(Helpers.ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), TalsaliaResources.AddCouponFailedMessage, "OK", () => { });
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Any exception, including one from the reload, shows the generic unknown-error
                // text instead of a server message.
                await _dialogService.ShowError(Resource.ServerErrorMessages.UnknownServerErrorMessage, TalsaliaResources.AddCouponFailedMessage, "OK", () => { });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ShareCouponAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsCouponShare);
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // The share text passes the invitation amount and the user's own code to the
                // resource template as format arguments 0 and 1. The link is ServerUrl with
                // "mobile/coupon" appended directly, with no separator added.
                await Share.RequestAsync(new ShareTextRequest
                {
                    Text = string.Format(TalsaliaResources.ShareCouponText,
                                         CouponData.InvitationCouponAmount,
                                         CouponData.MyCouponCode),
                    Title = TalsaliaResources.ShareCouponTitle,
                    Uri = $"{Settings.ServerUrl}mobile/coupon"
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task CopyCouponAction()
        {
            Analytics.TrackEvent("SettingsCoupon.Copy");
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // The toast appears only if setting the clipboard did not throw.
                await Clipboard.SetTextAsync(CouponData.MyCouponCode);

                _toastService.Show(TalsaliaResources.CouponCodeCopiedToTheClipboardText);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task HelpAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsCouponHelp);
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // The help page language comes from Settings.UserLanguage. For example, a
                // ServerUrl ending in "/" and the language "de" give ".../mobile/coupon?lang=de".
                var helpUrl = string.Format("{0}mobile/coupon?lang={1}", Settings.ServerUrl, Settings.UserLanguage);
                await BrowserHelper.OpenBrowser(helpUrl);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task SelectCouponAction(CouponRow selectedCoupon)
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsCouponSelect);
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                if (selectedCoupon != null)
                {
                    // The details view model is reset, then fetched from SimpleIoc.Default and
                    // given the selected row before the page is pushed, so the page already has
                    // its coupon when it appears.
                    ViewModelLocator.ResetViewModel<CouponDetailsViewModel>();

                    CouponDetailsViewModel vm = SimpleIoc.Default.GetInstance<CouponDetailsViewModel>();
                    vm.Init(selectedCoupon);

                    await _navigationService.PushAsync("CouponDetailsPage");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
