/*
 * Backs the coupon settings screen, where the user redeems a new coupon code, shares or copies
 * their own invitation code, opens a help page, or drills into one coupon. CouponData is filled in
 * from outside before the page is shown, and the list in it is then refreshed in place after each
 * successful redemption. Every action runs under the shared IsBusy flag: it returns early if the
 * flag is set, sets it for the length of its work, and clears it in a finally block. Failures are
 * reported to crash tracking, and only redemption also shows an error dialog.
 */
using System;
using System.Windows.Input;

using GalaSoft.MvvmLight;

using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;

using Plugin.Share;
using Plugin.Share.Abstractions;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Crashes;
using Talsalia.Service.Interface;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using Talsalia.Model;
using Talsalia.Service.Dto;
using System.Linq;
using Talsalia.Resource;
using Talsalia.Helpers;
using Microsoft.AppCenter.Analytics;

namespace Talsalia.ViewModel
{
    public class SettingsCouponViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly ILocalize _localizeService;
        private readonly IProfileService _profileService;
        private readonly IDialogService _dialogService;
        private readonly IToastService _toastService;

        private bool _isBusy;
        private string _newCouponCode;
        /// <summary>
        /// Holds the profile's coupon list and invitation details; the add, share and copy actions
        /// read it without a null check, so it must be assigned before they run.
        /// </summary>
        private ProfileCouponsModel _couponData;

        public ICommand AddNewCouponCommand { get; private set; }
        public ICommand ShareCouponCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }
        public ICommand CopyCouponCommand { get; private set; }
        public ICommand SelectCouponCommand { get; private set; }

        public SettingsCouponViewModel(
            INavigationService navigationService,
            ILocalize localizeService,
            IProfileService profileService,
            IDialogService dialogService,
            IToastService toastService)
        {
            _navigationService = navigationService;
            _localizeService = localizeService;
            _profileService = profileService;
            _dialogService = dialogService;
            _toastService = toastService;

            // The add, share, copy and help commands are disabled while IsBusy is true, so the UI
            // cannot start a second action while one is in progress.
            AddNewCouponCommand = new RelayCommand(
                AddNewCouponAction,
                () =>
                {
                    return !IsBusy;
                }
            );

            ShareCouponCommand = new RelayCommand(
                 ShareCouponAction,
                () =>
                {
                    return !IsBusy;
                }
            );

            CopyCouponCommand = new RelayCommand(
                 CopyCouponAction,
                () =>
                {
                    return !IsBusy;
                }
            );

            HelpCommand = new RelayCommand(
                HelpAction,
                () =>
                {
                    return !IsBusy;
                }
            );

            // This command has no can-execute check, so SelectCouponAction relies on its own
            // IsBusy test to ignore taps during other work.
            SelectCouponCommand = new RelayCommand<CouponRow>(
                SelectCouponAction
            );
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // Set returns true only when the value actually changes, so the commands re-query
                // CanExecute only on real busy/idle transitions.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    AddNewCouponCommand.RaiseCanExecuteChangedOnCommand();
                    ShareCouponCommand.RaiseCanExecuteChangedOnCommand();
                    HelpCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }
        
        public ProfileCouponsModel CouponData
        {
            get { return _couponData; }
            set {
                // HasCoupon is computed from CouponData, so bindings to it must be told when a new
                // model is assigned.
                if (Set(() => CouponData, ref _couponData, value))
                {
                    RaisePropertyChanged(() => HasCoupon);
                }
            }
        }

        public string NewCouponCode
        {
            get { return _newCouponCode; }
            set { Set(() => NewCouponCode, ref _newCouponCode, value); }
        }

        public bool HasCoupon
        {
            get 
            {
                // False both for a missing model and for an empty list; for example, a model with
                // 0 coupons hides the coupon list just as a null model does.
                if (CouponData != null && CouponData.MyCoupons.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private async void AddNewCouponAction()
        {
            // The analytics event is sent before the busy check, so a tap that is ignored while
            // busy is still counted.
            Analytics.TrackEvent(AppCenterMessages.SettingsCouponAdd);

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // A blank or whitespace-only code makes no server call and shows no message; only
                // the busy flag is toggled.
                if (!string.IsNullOrWhiteSpace(NewCouponCode))
                {
                    var result = await _profileService.AddCouponAsync(Settings.SessionTicket, NewCouponCode);
                    if (result.IsSuccessful)
                    {
                        await _dialogService.ShowMessage(TalsaliaResources.AddCouponSuccessMessage, TalsaliaResources.InformationText);
                        // Clearing the entry field after success keeps the same code from being
                        // submitted again by a second tap.
                        NewCouponCode = string.Empty;

                        // The existing collection is emptied and refilled rather than replaced, so
                        // views bound to MyCoupons see the changes; if the reload below fails or
                        // returns null, the list stays empty.
                        CouponData.MyCoupons.Clear();

                        var coupons = await _profileService.GetProfileCouponsAsync(Settings.SessionTicket);

                        if (coupons != null && coupons.MyCoupons != null)
                        {
                            // Ascending by ValidTo, so the coupon that expires soonest appears
                            // first.
                            foreach (var coupon in coupons.MyCoupons.OrderBy(c => c.ValidTo))
                            {
                                CouponData.MyCoupons.Add(new CouponRow(coupon));
                            }

                            // CouponData itself was not reassigned, so its setter did not fire and
                            // HasCoupon has to be re-announced here.
                            RaisePropertyChanged(() => HasCoupon);
                        }
                    }
                    else
                    {
                        // The server's error code is turned into a localized message; the empty
                        // callback means closing the dialog does nothing more.
                        await _dialogService.ShowError(Helpers.ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), TalsaliaResources.AddCouponFailedMessage, "OK", () => { });
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Exceptions such as network failures have no server error code, so a generic
                // unknown-error text is shown instead.
                await _dialogService.ShowError(Resource.ServerErrorMessages.UnknownServerErrorMessage, TalsaliaResources.AddCouponFailedMessage, "OK", () => { });
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ShareCouponAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsCouponShare);

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Sharing is started synchronously, so the busy flag is held only for the duration
                // of this call and not until the share sheet closes.
                CrossShare.Current.Share(new ShareMessage
                {
                    Title = TalsaliaResources.ShareCouponTitle,
                    Text = string.Format(TalsaliaResources.ShareCouponText, CouponData.InvitationCouponAmount, CouponData.MyCouponCode),
                    Url = $"{Settings.ServerUrl}mobile/coupon"
                },
                new ShareOptions
                {
                    ChooserTitle = TalsaliaResources.ShareCouponChooserDialogTitle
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

        private void CopyCouponAction()
        {
            Analytics.TrackEvent("SettingsCoupon.Copy");

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // The user's own coupon code goes to the clipboard first, and the toast only
                // appears if that call did not throw.
                CrossShare.Current.SetClipboardText(CouponData.MyCouponCode);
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

        private void HelpAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsCouponHelp);

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // The help page is the same server path used for sharing, with the user's language
                // added as a query parameter.
                string url = $"{Settings.ServerUrl}mobile/coupon?lang={Settings.UserLanguage}";
                BrowserHelper.OpenBrowser(url);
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

        private async void SelectCouponAction(CouponRow selectedCoupon)
        {
            Analytics.TrackEvent(AppCenterMessages.SettingsCouponSelect);

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // A null selection, which can occur when the list clears its selection, is
                // ignored.
                if (selectedCoupon != null)
                {
                    // The details view model is reset and then fetched from the container, which
                    // yields a fresh instance; Init must run before the push so the page binds to
                    // the chosen coupon.
                    ViewModelLocator.ResetViewModel<SettingsCouponDetailsViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<SettingsCouponDetailsViewModel>();                    
                    vm.Init(selectedCoupon);

                    await _navigationService.PushAsync("SettingsCouponDetailsPage");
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
