/*
 * Lets the user lengthen a reservation by a chosen number of minutes. It shows the price from a
 * list of precomputed fee items and a bar chart of parked versus added time. Init must be called
 * with the reservation, the latest allowed end and the fee list; it computes the selectable
 * maximum and preselects the minimum extension. Each selection recomputes the new end, looks up
 * the matching fee and recalculates the chart percentages. Confirming asks for consent, calls the
 * extension service, reinitializes the ongoing parking view model with fresh details, goes back
 * and asks the map to refresh, while IsBusy disables all three commands.
 */
using GalaSoft.MvvmLight;
using System;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Talsalia.Model;
using System.Collections.Generic;
using ServiceInterface = Talsalia.Service.Interface;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Talsalia.Helpers;
using Talsalia.Service.Dto;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Talsalia.Messages;
using Xamarin.Forms;

namespace Talsalia.ViewModel
{
    public class ExtendParkingViewModel : ViewModelBase
    {
        #region Fields

        private readonly ServiceInterface.INavigationService _navigationService;
        private readonly ServiceInterface.IParkingService _parkingService;
        private readonly IDialogService _dialogService;

        private bool _isBusy;
        private ReservationDetailsModel _reservationDetails;
        private DateTime _newPlannedEnd;
        /// <summary>
        /// Latest end the server allows; null means no limit was given.
        /// </summary>
        private DateTime? _exendableUntil;

        /// <summary>
        /// The four slice values are percentages of the extended booking length, computed in
        /// UpdateDiagram.
        /// </summary>
        private float _addedParkingSliceStart;
        private float _addedParkingSliceEnd;
        private float _alreadyParkedSliceStart;
        private float _alreadyParkedSliceEnd;

        #endregion

        #region Commands

        public ICommand CancelCommand { get; private set; }

        public ICommand ExtendParkingCommand { get; private set; }

        public ICommand ConfirmExtendParkingCommand { get; private set; }

        #endregion Commands

        #region Constructor

        public ExtendParkingViewModel(ServiceInterface.INavigationService navigationService, ServiceInterface.IParkingService parkingService, IDialogService dialogService)
        {
            _navigationService = navigationService;
            _parkingService = parkingService;
            _dialogService = dialogService;

            ReservationData = new ReservationDetailsModel();

            #region Init Commands

            // Each command can run only while not busy; the IsBusy setter raises CanExecuteChanged
            // so the view re-queries these.
            CancelCommand = new RelayCommand(CancelAction, () => !IsBusy, false);
            ExtendParkingCommand = new RelayCommand<int>(ExtendParkingAction, (extendWithMins) => !IsBusy, false);
            ConfirmExtendParkingCommand = new RelayCommand(ConfirmExtendParkingAction, () => !IsBusy, false);

            #endregion
        }

        #endregion

        #region Properties

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    CancelCommand.RaiseCanExecuteChangedOnCommand();
                    ExtendParkingCommand.RaiseCanExecuteChangedOnCommand();
                    ConfirmExtendParkingCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public ReservationDetailsModel ReservationData
        {
            get { return _reservationDetails; }
            private set
            {
                Set(() => ReservationData, ref _reservationDetails, value);
            }
        }

        public DateTime NewPlannedEnd
        {
            get { return _newPlannedEnd; }
            private set
            {
                Set(() => NewPlannedEnd, ref _newPlannedEnd, value);
            }
        }

        private float _newEstimatedPrice = 0.0f;
        public float NewEstimatedPrice
        {
            get { return _newEstimatedPrice; }
            private set
            {
                Set(() => NewEstimatedPrice, ref _newEstimatedPrice, value);
            }
        }

        private float _extraCost = 0.0f;
        public float ExtraCost
        {
            get { return _extraCost; }
            private set
            {
                Set(() => ExtraCost, ref _extraCost, value);
            }
        }

        public DateTime? ExendableUntil
        {
            get { return _exendableUntil; }
            private set
            {
                Set(() => ExendableUntil, ref _exendableUntil, value);
            }
        }

        /// <summary>
        /// Smallest extension in minutes; both the initial SelectedValue and the value Init
        /// preselects.
        /// </summary>
        public static int MIN_EXTENSION_IN_MINS = 10;

        /// <summary>
        /// -1 when no limit is known, 0 when the limit is not after the planned end, otherwise the
        /// whole minutes up to the limit.
        /// </summary>
        private int _maxSelectableValue = -1;
        public int MaxSelectableValue
        {
            get { return _maxSelectableValue; }
            private set
            {
                Set(() => MaxSelectableValue, ref _maxSelectableValue, value);
            }
        }

        private int _selectedValue = MIN_EXTENSION_IN_MINS;
        public int SelectedValue
        {
            get { return _selectedValue; }
            set
            {
                Set(() => SelectedValue, ref _selectedValue, value);
            }
        }

        public float AddedParkingSliceStart
        {
            get { return _addedParkingSliceStart; }
            set { Set(() => AddedParkingSliceStart, ref _addedParkingSliceStart, value); }
        }

        public float AddedParkingSliceEnd
        {
            get { return _addedParkingSliceEnd; }
            set { Set(() => AddedParkingSliceEnd, ref _addedParkingSliceEnd, value); }
        }

        public float AlreadyParkedSliceStart
        {
            get { return _alreadyParkedSliceStart; }
            set { Set(() => AlreadyParkedSliceStart, ref _alreadyParkedSliceStart, value); }
        }

        public float AlreadyParkedSliceEnd
        {
            get { return _alreadyParkedSliceEnd; }
            set { Set(() => AlreadyParkedSliceEnd, ref _alreadyParkedSliceEnd, value); }
        }

        /// <summary>
        /// Fee items are matched by exact ExtendWithMins; a selection without a matching entry
        /// keeps the previous price figures and chart.
        /// </summary>
        public List<ExtensionFeeItemDto> Prices { get; set; }
        #endregion

        #region Methods

        public void Init(ReservationDetailsModel reservationData, DateTime? exendableUntil, List<ExtensionFeeItemDto> prices)
        {
            if (reservationData == null)
            {
                throw new ArgumentNullException("reservationData", "ReservationData should not be null!");
            }

            if (prices == null)
            {
                throw new ArgumentNullException("prices", "Prices should not be null!");
            }

            ReservationData = reservationData;
            NewPlannedEnd = reservationData.PlannedEnd;
            ExendableUntil = exendableUntil;
            if (exendableUntil != null)
            {
                if (exendableUntil.Value > reservationData.PlannedEnd)
                {
                    // E.g. planned end 10:00 and limit 11:30:45 give 90.75 minutes, which the int
                    // cast truncates to 90.
                    MaxSelectableValue = (int)exendableUntil.Value.Subtract(reservationData.PlannedEnd).TotalMinutes;
                }
                else
                {
                    MaxSelectableValue = 0;
                }
            }
            else
            {
                MaxSelectableValue = -1;
            }


            Prices = prices;

            // Runs the selection logic for the minimum so end, price and chart are filled on open;
            // if IsBusy were true this call would return without doing anything.
            ExtendParkingAction(MIN_EXTENSION_IN_MINS);
        }

        #endregion

        #region Command Actions

        private void CancelAction()
        {
            // PopAsync is not awaited, so CancelAction returns before the navigation finishes.
            _navigationService.PopAsync();
        }

        private void ExtendParkingAction(int extendWithMins)
        {
            if (IsBusy)
            {
                return;
            }
            try
            {
                IsBusy = true;

                // SelectedValue and NewPlannedEnd change even when no fee item matches, while
                // price, cost and chart stay as they were.
                SelectedValue = extendWithMins;
                NewPlannedEnd = ReservationData.PlannedEnd.AddMinutes(extendWithMins);

                // SingleOrDefault throws when two fee items share the same minutes; that exception
                // is only reported through Crashes.TrackError.
                ExtensionFeeItemDto priceItem = Prices.SingleOrDefault(p => p.ExtendWithMins == extendWithMins);
                if (priceItem != null)
                {
                    NewEstimatedPrice = priceItem.NewEstimatedPrice;
                    ExtraCost = priceItem.ExtraCost;
                    UpdateDiagram();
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

        private async void ConfirmExtendParkingAction()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // The extra cost fills the first placeholder of the confirmation text, with "Ft"
                // as the currency label in the second.
                string confirmMessage = string.Format(Resource.TalsaliaResources.ExtendParkingConfirmationMessage, ExtraCost, "Ft");
                bool confirmed = await _dialogService.ShowMessage(confirmMessage, Resource.TalsaliaResources.ConfirmationText, Resource.TalsaliaResources.ExtendParkingButtonText, Resource.TalsaliaResources.CancelButtonText.ToUpperInvariant(), (b) => { });
                if (confirmed)
                {
                    // DoExtend shows its own dialog on a failed extension and returns normally, so
                    // the map refresh below is sent whether or not the extension succeeded; only
                    // an exception skips it.
                    await DoExtend();

                    MessagingCenter.Send(new InitMapMessage()
                    {
                        LocalizeUser = false,
                        RefreshPinsOrZones = true
                    }, "InitMap");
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

        private async Task DoExtend()
        {
            // Sends the selected number of minutes, not the new end time.
            ExtendReservationResultDto result = await _parkingService.ExtendReservationAsync(Settings.SessionTicket, ReservationData.ReservationId, SelectedValue);
            if (result.IsSuccessful)
            {
                ReservationDetailsDto bookingDetails = await _parkingService.GetReservationDetailsAsync(Settings.SessionTicket, ReservationData.ReservationId);
                if (bookingDetails != null)
                {
                    ReservationDetailsModel model = new ReservationDetailsModel(bookingDetails);
                    // The existing ongoing parking view model is reused and reinitialized with the
                    // refreshed details before this page is popped.
                    OngoingParkingViewModel vm = SimpleIoc.Default.GetInstance<OngoingParkingViewModel>();
                    vm.Init(model);
                    // A null details response leaves the user on this page even though the
                    // extension succeeded.
                    await _navigationService.PopAsync();
                }
            }
            else
            {
                await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), Resource.TalsaliaResources.ErrorText);
            }
        }


        /// <summary>
        /// Example: start 9:00, planned end 10:00, 30 minutes selected, now 9:45. The extended
        /// length is 90 minutes, the parked slice ends at 45 / 90 * 100 = 50, and the added slice
        /// runs from 50 to 50 + 30 / 90 * 100 ≈ 83.3.
        /// </summary>
        private void UpdateDiagram()
        {
            DateTime now = DateTime.Now;
            // Start.Value throws when the reservation has no start time; ExtendParkingAction's
            // catch tracks it and all slices stay unchanged.
            TimeSpan bookingLength = ReservationData.PlannedEnd.Subtract(ReservationData.Start.Value);
            TimeSpan bookingLengthWithExtension = bookingLength.Add(TimeSpan.FromMinutes(SelectedValue));

            AlreadyParkedSliceStart = 0f;
            if (now < ReservationData.PlannedEnd)
            {
                TimeSpan elapsedTime = now - ReservationData.Start.Value;
                AlreadyParkedSliceEnd = (float)elapsedTime.TotalMinutes / (float)bookingLengthWithExtension.TotalMinutes * 100;
            }
            else
            {
                // Once the planned end has passed, the parked slice is pinned at 100, so the added
                // slice starts at 100 and ends above it, e.g. 100 + 30 / 90 * 100 ≈ 133.3.
                AlreadyParkedSliceEnd = 100;
            }
            AddedParkingSliceStart = AlreadyParkedSliceEnd;
            AddedParkingSliceEnd = AddedParkingSliceStart + (((float)SelectedValue / (float)bookingLengthWithExtension.TotalMinutes) * 100);
        }


        #endregion
    }
}
