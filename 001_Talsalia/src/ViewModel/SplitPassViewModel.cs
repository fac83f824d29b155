/*
 * Drives the screen that splits a parking pass. The user picks a start and end date and time and
 * confirms, and the request then goes to the pass service with the session ticket. The four date
 * and time setters keep the start no later than the end by moving the other side whenever the two
 * would cross. Init must supply the pass before the minimum date, lot navigation and split read
 * it. IsBusy guards navigation and the split call, and both commands are disabled while it is set.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using IDialogService = GalaSoft.MvvmLight.Views.IDialogService;
using MvvmHelpers.Commands;
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Microsoft.AppCenter.Crashes;

namespace Talsalia.ViewModel
{
    public class SplitPassViewModel : ViewModelBase
    {
        private readonly IDialogService _dialogService;
        private readonly IPassService _passService;
        private readonly INavigationService _navigationService;

        private PassRowModel _pass;
        private bool _isBusy;
        private DateTime _splitStartDate;
        private TimeSpan _splitStartTime;
        private DateTime _splitEndDate;
        private TimeSpan _splitEndTime;

        public ICommand NavigateToLotCommand { get; }
        public ICommand SplitPassCommand { get; }

        public SplitPassViewModel(IDialogService dialogService, IPassService passService, INavigationService navigationService)
        {
            _dialogService = dialogService;
            _passService = passService;
            _navigationService = navigationService;

            // Both commands are enabled only while IsBusy is false.
            NavigateToLotCommand = new AsyncCommand(NavigateToLotAction, (o) => !IsBusy);
            SplitPassCommand = new AsyncCommand(SplitPassAction, (o) => !IsBusy);
        }

        public PassRowModel Pass
        {
            get => _pass;
            private set
            {
                Set(() => Pass, ref _pass, value);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                }
            }
        }

        public DateTime SplitStartDate
        {
            get => _splitStartDate;
            set
            {
                // If the new start falls after the end, the end date and time are copied from the
                // start. The date copy goes through the end date setter, which runs its own ordering
                // check.
                if (Set(() => SplitStartDate, ref _splitStartDate, value))
                {
                    // The combined start value is notified too, since it is derived from this
                    // date.
                    RaisePropertyChanged(() => SplitStartDateTime);

                    if (SplitStartDateTime > SplitEndDateTime)
                    {
                        // The time goes into the field first, so when the end date setter runs its
                        // check the end already equals the start and no correction fires back.
                        // Example: both dates on the same day with the end at 10:00 and the start
                        // at 11:00; moving the start to the next day sets the end to the next day
                        // at 11:00.
                        _splitEndTime = SplitStartTime;
                        RaisePropertyChanged(() => SplitEndTime);
                        RaisePropertyChanged(() => SplitEndDateTime);
                        SplitEndDate = SplitStartDate;
                    }
                }
            }
        }

        public TimeSpan SplitStartTime
        {
            get => _splitStartTime;
            set
            {
                if (Set(() => SplitStartTime, ref _splitStartTime, value))
                {
                    RaisePropertyChanged(() => SplitStartDateTime);

                    // If only the start time passes the end, the end time and then the end date
                    // are set through their setters. Example: same date, end 17:00, start moved to
                    // 18:00, so the end time becomes 18:00 and the end date setter sees an
                    // unchanged date and does nothing.
                    if (SplitStartDateTime > SplitEndDateTime)
                    {
                        SplitEndTime = SplitStartTime;
                        SplitEndDate = SplitStartDate;
                    }
                }
            }
        }

        public DateTime SplitEndDate
        {
            get => _splitEndDate;
            set
            {
                // If the new end falls before the start, the start date and time are copied from
                // the end. The date copy goes through the start date setter.
                if (Set(() => SplitEndDate, ref _splitEndDate, value))
                {
                    RaisePropertyChanged(() => SplitEndDateTime);

                    if (SplitEndDateTime < SplitStartDateTime)
                    {
                        // This mirrors the start date setter: the start time is written to its
                        // field before the start date setter runs, so the start already equals the
                        // end when that setter checks the order.
                        _splitStartTime = SplitEndTime;
                        RaisePropertyChanged(() => SplitStartTime);
                        RaisePropertyChanged(() => SplitStartDateTime);
                        SplitStartDate = SplitEndDate;
                    }
                }
            }
        }

        public TimeSpan SplitEndTime
        {
            get => _splitEndTime;
            set
            {
                if (Set(() => SplitEndTime, ref _splitEndTime, value))
                {
                    RaisePropertyChanged(() => SplitEndDateTime);

                    // If only the end time moves before the start, the start time and then the
                    // start date follow it through their setters, leaving start equal to end.
                    if (SplitEndDateTime < SplitStartDateTime)
                    {
                        SplitStartTime = SplitEndTime;
                        SplitStartDate = SplitEndDate;
                    }
                }
            }
        }

        /// <summary>
        /// The date part is combined with the time span in minutes; for example, a time of 14:30
        /// adds 870 minutes to midnight of the chosen date.
        /// </summary>
        private DateTime SplitStartDateTime => SplitStartDate.Date.AddMinutes(SplitStartTime.TotalMinutes);
        private DateTime SplitEndDateTime => SplitEndDate.Date.AddMinutes(SplitEndTime.TotalMinutes);

        /// <summary>
        /// Yields the later of the current time and the pass's ValidFrom. It reads Pass, so Init
        /// must have run, and its value is computed on each read.
        /// </summary>
        public DateTime SplitStartMinDate => DateTime.Now > Pass.ValidFrom ? DateTime.Now : Pass.ValidFrom;

        public void Init(PassRowModel pass)
        {
            Pass = pass;
        }

        private async Task NavigateToLotAction()
        {
            if (IsBusy)
                return;
            try
            {
                // The map opens only when the address has coordinates; otherwise nothing happens
                // and finally just clears IsBusy.
                if (Pass.ParkingLotAddress.HasGeoLocation)
                {
                    IsBusy = true;
                    await NavigationMapSelector.OpenMap(Pass.ParkingLotName, Pass.ParkingLotAddress);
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

        private async Task SplitPassAction()
        {
            // The confirmation text is formatted with the combined start and end values. The split
            // runs from the callback only when the user confirms, and this action does not set
            // IsBusy itself.
            await _dialogService.ShowMessage(
                string.Format(TalsaliaResources.SplitPassConfirmationText, SplitStartDateTime, SplitEndDateTime),
                TalsaliaResources.ConfirmationText,
                "OK",
                TalsaliaResources.CancelButtonText.ToUpperInvariant(),
                async (confirmed) =>
            {
                if (confirmed)
                {
                    await SplitPass();
                }
            });
        }

        private async Task SplitPass()
        {
            // The busy check happens here rather than before the dialog, so a second split is
            // refused only once the first call is under way.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;

                SplitPassRequestDto splitPassRequest = new SplitPassRequestDto
                {
                    Ticket = Settings.SessionTicket,
                    PassId = Pass.PassId,
                    From = SplitStartDateTime,
                    To = SplitEndDateTime
                };

                var splitPassResult = await _passService.SplitPass(splitPassRequest);

                if (splitPassResult.IsSuccessful)
                {
                    // IsBusy is cleared before popping to the root; finally clears it again, and
                    // Set ignores the unchanged value.
                    IsBusy = false;
                    await _navigationService.PopToRootAsync();
                }
                else
                {
                    // The too-short error text is a format string that is filled with the minimum
                    // pass length in hours from the result; other codes show only their localized
                    // text.
                    if (splitPassResult.ErrorCode == "pass_split_error_duration_too_short")
                    {
                        await _dialogService.ShowMessage(
                            string.Format(Talsalia.Helpers.ServerErrorMessages.GetLocalizedMessage(splitPassResult.ErrorCode), splitPassResult.MinPassLengthHour),
                            TalsaliaResources.SplitPassFailedMessageText);
                    }
                    else
                    {
                        await _dialogService.ShowMessage(Talsalia.Helpers.ServerErrorMessages.GetLocalizedMessage(splitPassResult.ErrorCode), TalsaliaResources.SplitPassFailedMessageText);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only reported, with no message shown to the user.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
