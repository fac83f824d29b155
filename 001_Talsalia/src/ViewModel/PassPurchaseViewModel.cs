/*
 * Lets the user pick a pass for one parking lot, choose its start, confirm the price and buy it.
 * Init fills the pass list ordered by base price and selects the first row.
 * PassTypeItemSelectAction then fixes the start date, its lower bound and whether it is editable
 * for that pass type, and every StartDate assignment recomputes EndDate through UpdateEndDate.
 * PurchasePassAction builds a confirmation text from the selection, calls BuyPass and returns to
 * the root page on success; card or balance errors can lead to the payment settings page through
 * OpenSettingsPayment. The purchase command is enabled only while idle with a pass selected.
 */
namespace Talsalia.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Ioc;
    using IDialogService = GalaSoft.MvvmLight.Views.IDialogService;
    using Helpers;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;
    using Model;
    using Resource;
    using Service.Dto;
    using Service.Interface;
    using Xamarin.Forms;
    using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

    /// <summary>
    /// View Model for PassPurchase page
    /// </summary>
    public class PassPurchaseViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly IPassService _passService;
        readonly IDialogService _dialogService;
        /// <summary>
        /// Used only to load the payment profile before opening the payment settings page.
        /// </summary>
        readonly IProfileService _profileService;

        bool _isBusy;
        ObservableCollection<AvailablePassRowModel> _availablePassesList;
        /// <summary>
        /// Source of the type, price, id and restrictions used by the end date, the confirmation
        /// text and the purchase call.
        /// </summary>
        AvailablePassRowModel _selectedPassType;
        /// <summary>
        /// Holds date and time of day; StartDateProxy exposes only its date part.
        /// </summary>
        DateTime _startDate;
        /// <summary>
        /// Recomputed from StartDate and the selected pass type by UpdateEndDate.
        /// </summary>
        DateTime _endDate;
        /// <summary>
        /// Lower bound for the start; today, or the first day of the current month or week for
        /// monthly and weekly passes.
        /// </summary>
        DateTime _minStartDate;
        string _parkingLotName;
        /// <summary>
        /// Set false by the select action for 24-hour, monthly and weekly passes, whose start the
        /// code fixes, and true for the other handled types.
        /// </summary>
        bool _isStartDateEditable;
        PaymentMode _paymentMode;
        string _companyName;

        /// <summary>
        /// Pass type item select command
        /// </summary>
        public ICommand PassTypeItemSelectCommand { get; private set; }

        /// <summary>
        /// Purchase pass command
        /// </summary>
        public ICommand PurchasePassCommand { get; private set; }

        /// <summary>
        /// Gets or initializes view model instance
        /// </summary>
        /// <param name="navigationService">Navigation service</param>
        /// <param name="passService">Pass service</param>
        /// <param name="dialogService">Dialog service</param>
        /// <param name="profileService">Profile service</param>
        public PassPurchaseViewModel(
            INavigationService navigationService,
            IPassService passService,
            IDialogService dialogService,
            IProfileService profileService)
        {
            _navigationService = navigationService;
            _passService = passService;
            _dialogService = dialogService;
            _profileService = profileService;

            _availablePassesList = new ObservableCollection<AvailablePassRowModel>();
            // An initial start before Init runs; Init and the pass selection overwrite it.
            _startDate = DateTime.Now;

            PassTypeItemSelectCommand = new RelayCommand<AvailablePassRowModel>(PassTypeItemSelectAction);
            // CanExecute needs an idle view model and a selection; the IsBusy and SelectedPassType
            // setters raise CanExecuteChanged when their values change.
            PurchasePassCommand = new RelayCommand(PurchasePassAction, () => !IsBusy && SelectedPassType != null);
        }

        /// <summary>
        /// Determines whether current view model is busy or available for a new action
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            // Set returns true only when the value changed, so the command is re-evaluated only on
            // real transitions.
            private set { if (Set(() => IsBusy, ref _isBusy, value)) { CommandExtensions.RaiseCanExecuteChangedOnCommand(PurchasePassCommand); } }
        }

        /// <summary>
        /// List of available passes
        /// </summary>
        public ObservableCollection<AvailablePassRowModel> AvailablePassesList
        {
            get { return _availablePassesList; }
            private set { Set(() => AvailablePassesList, ref _availablePassesList, value); }
        }

        /// <summary>
        /// Selected pass type
        /// </summary>
        public AvailablePassRowModel SelectedPassType
        {
            get
            {
                return _selectedPassType;
            }
            set
            {
                if (Set(() => SelectedPassType, ref _selectedPassType, value)) { CommandExtensions.RaiseCanExecuteChangedOnCommand(PurchasePassCommand); }
            }
        }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>Original start date</value>
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                // The proxy changes with StartDate, so its binding is notified too. UpdateEndDate
                // runs even when the value is unchanged, so assigning the same start after a pass
                // type change still gives the new type's end.
                if (Set(() => StartDate, ref _startDate, value))
                    RaisePropertyChanged(() => StartDateProxy);
                UpdateEndDate();
            }
        }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>Date only part</value>
        public DateTime StartDateProxy
        {
            get { return _startDate.Date; }
            // Keeps the current time of day: with StartDate at 14:30 and a newly picked day D,
            // StartDate becomes D at 14:30. Going through StartDate also recomputes EndDate.
            set { StartDate = value.Date + StartDate.TimeOfDay; }
        }

        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>The end date.</value>
        public DateTime EndDate
        {
            get { return _endDate; }
            set { Set(() => EndDate, ref _endDate, value); }
        }

        /// <summary>
        /// Gets or sets the minimum start date
        /// </summary>
        public DateTime MinStartDate
        {
            get { return _minStartDate; }
            set { Set(() => MinStartDate, ref _minStartDate, value); }
        }

        /// <summary>
        /// Is start date field editable
        /// </summary>
        public bool IsStartDateEditable
        {
            get { return _isStartDateEditable; }
            private set { Set(() => IsStartDateEditable, ref _isStartDateEditable, value); }
        }

        /// <summary>
        /// Gets page title
        /// </summary>
        public string PageTitle
        {
            get
            {
                // Built on each read from the resource format and the lot name; Init raises its
                // change after storing the name.
                return string.Format(TalsaliaResources.PassPurchasePageTitle, _parkingLotName);
            }
        }

        /// <summary>
        /// Gets or sets the payment mode.
        /// </summary>
        /// <value>The payment mode.</value>
        public PaymentMode PaymentMode
        {
            get { return _paymentMode; }
            set { Set(() => PaymentMode, ref _paymentMode, value); }
        }

        /// <summary>
        /// Gets or sets the name of the company.
        /// </summary>
        /// <value>The name of the company.</value>
        public string CompanyName
        {
            get { return _companyName; }
            set { Set(() => CompanyName, ref _companyName, value); }
        }

        /// <summary>
        /// Initializes the view model with the parking lot and its available passes
        /// </summary>
        /// <param name="parkingLotName">Parking lot name</param>
        public void Init(string parkingLotName, List<AvailablePassDto> availablePasses, PaymentMode paymentMode, string companyName)
        {
            // Both checks run before any state changes, so a rejected call leaves the view model
            // as it was.
            if (availablePasses == null)
                throw new ArgumentNullException(nameof(availablePasses));

            if (string.IsNullOrWhiteSpace(parkingLotName))
                throw new ArgumentNullException(nameof(parkingLotName));

            _parkingLotName = parkingLotName;
            RaisePropertyChanged(nameof(PageTitle));

            // Ordered by base price before the fee is added, so the first row, which becomes the
            // default selection, has the lowest base price.
            foreach (var pass in availablePasses.OrderBy(p => p.Price))
            {
                // Rows are appended to the existing collection, which is not cleared here. The
                // shown price includes the service fee: Price 10 and ServiceFee 2 give 12.
                AvailablePassesList.Add(new AvailablePassRowModel
                {
                    // We display only one final price which customer has to pay according to the new fee model (2017/2/3) with service costs added to pass price 
                    Price = pass.Price + pass.ServiceFee,
                    PassType = pass.PassType,
                    AvailablePassId = pass.AvailablePassId,
                    PassUsageRestriction = pass.PassUsageRestriction,
                    UsageRestrictionFromHour = pass.UsageRestrictionFromHour,
                    UsageRestrictionToHour = pass.UsageRestrictionToHour,
                    IsSelected = false
                });
            }

            // On a fresh instance no pass is selected yet, so these assignments leave EndDate
            // alone until the select action below sets the type's dates.
            MinStartDate = DateTime.Today;
            StartDate = DateTime.Now;
            // FirstOrDefault gives null for an empty pass list; the select action then returns
            // early and the purchase command stays disabled.
            SelectedPassType = AvailablePassesList.FirstOrDefault();
            // Called directly so the default row is marked and its type's start rules apply, which
            // in turn set EndDate.
            PassTypeItemSelectAction(SelectedPassType);

            // Used later only by the confirmation text and the purchase call.
            PaymentMode = paymentMode;
            CompanyName = companyName;
        }

        /// <summary>
        /// Handle change in pass type selection
        /// </summary>
        /// <param name="selectedPassType">Selected pass type</param>
        private void PassTypeItemSelectAction(AvailablePassRowModel selectedPassType)
        {
            Analytics.TrackEvent("PassPurchase.PassTypeSelect");

            // The incoming row replaces the selection only when one already exists; from Init the
            // argument is the current selection itself.
            if (SelectedPassType != null)
            {
                SelectedPassType = selectedPassType;
            }

            // The busy check comes after the selection update, so a tap during a purchase still
            // changes SelectedPassType but skips the marking and date rules below.
            if (IsBusy)
                return;

            if (SelectedPassType == null)
                return;

            try
            {
                IsBusy = true;
                // The row that is the selection by reference gets IsSelected true and every other
                // row false.
                foreach (var pass in AvailablePassesList)
                {
                    pass.IsSelected = pass == SelectedPassType;
                }

                var today = DateTime.Today;
                // Each case sets the start bound, the start and whether the user may edit it; each
                // StartDate assignment recomputes EndDate for the new type.
                switch (SelectedPassType.PassType)
                {
                    case PassType.Daily:
                        IsStartDateEditable = true;
                        MinStartDate = today;
                        StartDate = today;
                        break;
                    case PassType.Hour24:
                        // This case is queued to the main thread, so it can run after this method
                        // has returned and IsBusy has been cleared in finally.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsStartDateEditable = false;
                            MinStartDate = today;
                            // The 24-hour pass starts at the current moment rather than midnight.
                            StartDate = DateTime.Now;
                        });
                        break;
                    case PassType.Day30:
                        IsStartDateEditable = true;
                        MinStartDate = today;
                        StartDate = today;
                        break;
                    case PassType.Day7:
                        IsStartDateEditable = true;
                        MinStartDate = today;
                        StartDate = today;
                        break;
                    case PassType.Monthly:
                        IsStartDateEditable = false;
                        // Any day of the month yields day 1 of that month at 00:00, which is also
                        // the earliest allowed start.
                        var monthlyStart = new DateTime(today.Year, today.Month, 1, 0, 0, 0);
                        MinStartDate = monthlyStart;
                        StartDate = monthlyStart;
                        break;
                    case PassType.Weekly:
                        IsStartDateEditable = false;
                        // The value from StartOfWeek is rebuilt from its year, month and day,
                        // dropping any time of day, so the start is at 00:00.
                        var weeklyStart = today.StartOfWeek(DayOfWeek.Monday);
                        weeklyStart = new DateTime(weeklyStart.Year, weeklyStart.Month, weeklyStart.Day, 0, 0, 0);
                        MinStartDate = weeklyStart;
                        StartDate = weeklyStart;
                        break;
                    case PassType.Day90:
                        IsStartDateEditable = true;
                        MinStartDate = today;
                        StartDate = today;
                        break;
                    case PassType.Day365:
                        IsStartDateEditable = true;
                        MinStartDate = today;
                        StartDate = today;
                        break;
                    // Any other type leaves the dates and editability as they were.
                    default:
                        break;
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

        /// <summary>
        /// Updates the end date.
        /// </summary>
        void UpdateEndDate()
        {
            // Before a pass is selected EndDate keeps its previous value.
            if (SelectedPassType == null)
                return;

            DateTime endDate;
            // Monthly uses AddMonths, so a start on day 1 at 00:00 ends on day 1 of the next
            // month; Hour24 from 14:30 ends at 14:30 the next day; the others add fixed days,
            // Weekly 7.
            switch (SelectedPassType.PassType)
            {
                case PassType.Daily:
                    endDate = StartDate.AddDays(1);
                    break;
                case PassType.Hour24:
                    endDate = StartDate.AddHours(24);
                    break;
                case PassType.Day30:
                    endDate = StartDate.AddDays(30);
                    break;
                case PassType.Day7:
                    endDate = StartDate.AddDays(7);
                    break;
                case PassType.Monthly:
                    endDate = StartDate.AddMonths(1);
                    break;
                case PassType.Weekly:
                    endDate = StartDate.AddDays(7);
                    break;
                case PassType.Day90:
                    endDate = StartDate.AddDays(90);
                    break;
                case PassType.Day365:
                    endDate = StartDate.AddDays(365);
                    break;
                default:
                    // An unlisted type returns without touching EndDate.
                    return;
            }
            EndDate = endDate;
        }

        /// <summary>
        /// Purchase pass button action
        /// </summary>
        async void PurchasePassAction()
        {
            // Logged before the busy check, so ignored taps are counted too.
            Analytics.TrackEvent("PassPurchase.Purchase");

            if (IsBusy)
                return;

            try
            {
                // Held across the confirmation dialog as well as the purchase call, which keeps
                // the command disabled while the dialog is open.
                IsBusy = true;

                string confirmMessage = GetConfirmationMessage();

                var confirmed = await _dialogService.ShowMessage(
                    confirmMessage,
                    TalsaliaResources.ConfirmationText,
                    TalsaliaResources.PurchaseButtonText.ToUpperInvariant(),
                    TalsaliaResources.CancelButtonText.ToUpperInvariant(),
                    c => { });

                // confirmed is true only for the purchase button; cancelling ends the method with
                // IsBusy cleared in finally.
                if (confirmed)
                {
                    // A 24-hour pass is sent with no start date; every other type sends StartDate
                    // including its time of day.
                    DateTime? startDate = null;
                    if (SelectedPassType.PassType != PassType.Hour24)
                    {
                        startDate = StartDate;
                    }

                    // Success is read from PassId having a value; on failure ErrorCode chooses the
                    // dialog.
                    var result = await _passService.BuyPass(Settings.SessionTicket, SelectedPassType.AvailablePassId, PaymentMode, startDate);
                    if (result != null)
                    {
                        if (result.PassId.HasValue)
                        {
                            // The two outcomes differ only in the message shown before returning
                            // to the root page.
                            if (result.IsAsyncPayment)
                            {
                                await _dialogService.ShowMessage(TalsaliaResources.PaymentStartedSuccessfullyMesssageText, TalsaliaResources.InformationText);
                            }
                            else
                            {
                                await _dialogService.ShowMessage(TalsaliaResources.PaymentSuccessfulMesssageText, TalsaliaResources.InformationText);
                            }

                            IsBusy = false;

                            if (Device.RuntimePlatform == Device.iOS) // HACK for iOS https://bugzilla.xamarin.com/show_bug.cgi?id=47068
                            {
                                await Task.Delay(100);
                            }

                            await _navigationService.PopToRootAsync();
                        }
                        else
                        {
                            // Clearing IsBusy here lets OpenSettingsPayment, run from a Yes
                            // callback below, pass its own busy check.
                            IsBusy = false;

                            // A negative balance and a missing or expired card both offer payment
                            // settings; any other code only shows its localized message.
                            if (result.ErrorCode == "error_balance_negative")
                            {
                                var message = $"{ServerErrorMessages.GetLocalizedMessage(result.ErrorCode)} {TalsaliaResources.WouldYouLikeToPayOutYourDebtText}";

                                await _dialogService.ShowMessage(message, TalsaliaResources.PurchasePassFailedMessageText,
                                        TalsaliaResources.YesText.ToUpperInvariant(), TalsaliaResources.NoText.ToUpperInvariant(),
                                        async c =>
                                        {
                                            if (c)
                                            {
                                                await OpenSettingsPayment();
                                            }
                                        });
                            }
                            else if (result.ErrorCode == "error_bankcard_expired" || result.ErrorCode == "error_no_bankcard")
                            {
                                var message = $"{ServerErrorMessages.GetLocalizedMessage(result.ErrorCode)} {TalsaliaResources.WouldYouLikeToAddANewBankCardText}";

                                await _dialogService.ShowMessage(message, TalsaliaResources.PurchasePassFailedMessageText,
                                        TalsaliaResources.YesText.ToUpperInvariant(), TalsaliaResources.NoText.ToUpperInvariant(),
                                        async c =>
                                        {
                                            if (c)
                                            {
                                                await OpenSettingsPayment();
                                            }
                                        });
                            }
                            else
                            {
                                await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), TalsaliaResources.PurchasePassFailedMessageText);
                            }
                        }
                    }
                    else
                    {
                        // A null result is shown as an unknown error.
                        await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage("error_unknown"), TalsaliaResources.PurchasePassFailedMessageText);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from dialogs, the purchase call or navigation are reported and not
                // rethrown.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Gets the confirmation message.
        /// </summary>
        /// <returns>The confirmation message.</returns>
        private string GetConfirmationMessage()
        {
            // Stays null for no restriction or an unlisted one; string.Format then renders that
            // placeholder as empty text.
            string restriction = null;
            if (SelectedPassType.PassUsageRestriction != null)
            {
                switch (SelectedPassType.PassUsageRestriction.Value)
                {
                    case PassUsageRestriction.Weekend:
                        restriction = $"\n\n{TalsaliaResources.PassPurchaseRestrictionWeekendText}";
                        break;
                    case PassUsageRestriction.Time:
                        // The from and to hours go into the resource format unchanged.
                        restriction = $"\n\n{string.Format(TalsaliaResources.PassPurchaseRestrictionTimeText, SelectedPassType.UsageRestrictionFromHour, SelectedPassType.UsageRestrictionToHour)}";
                        break;
                    default:
                        break;
                }
            }

            // Arguments in order: pass type display name, lot name, start, end, price including
            // fee, and the restriction text, which begins with two line breaks when present.
            string message = string.Format(TalsaliaResources.PassPurchaseConfirmationText, SelectedPassType.PassType.ToDisplayName(), _parkingLotName, 
                                           StartDate, EndDate, SelectedPassType.Price, restriction);
            // Only company-paid purchases name the company bearing the cost.
            if (PaymentMode == PaymentMode.COMPANY)
            {
                message += Environment.NewLine + Environment.NewLine;
                message += string.Format(TalsaliaResources.BuyPassConfirmationCostBearerCompany, CompanyName);
            }
            // The closing question always comes last, after a blank line.
            message += $"{Environment.NewLine}{Environment.NewLine}{TalsaliaResources.AreYouSureYouWantToBuyItMessageText}";

            return message;
        }

        /// <summary>
        /// Loads the payment profile, hands it to the settings view model and opens the payment
        /// settings page; a null profile leads nowhere.
        /// </summary>
        private async Task OpenSettingsPayment()
        {
            // Returns at once while busy; PurchasePassAction clears the flag before offering this
            // page.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                var payment = await _profileService.GetProfilePaymentAsync(Settings.SessionTicket);

                if (payment != null)
                {
                    var model = new ProfilePaymentModel(payment);
                    // The settings view model is reset, fetched and given PaymentData before its
                    // page is pushed.
                    ViewModelLocator.ResetViewModel<SettingsPaymentsViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<SettingsPaymentsViewModel>();
                    vm.PaymentData = model;

                    await _navigationService.PushAsync("SettingsPaymentPage");
                }
            }
            catch (Exception ex)
            {
                // Failures are reported, and finally clears IsBusy either way.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Cleanup when page destroy
        /// </summary>
        public override void Cleanup()
        {
            // Adds nothing to the MVVM Light base cleanup.
            base.Cleanup();
        }
    }
}
