/*
 * Loads the user's activity history (parkings, charging processes, passes and street parkings)
 * from the user activity service, wraps each entry in a row model, orders them newest first by a
 * per-type date and fills Items for the view. When a row is selected, ItemSelectCommand switches
 * on the row's runtime type, logs an analytics event for most types, fetches details from the
 * matching service, resets and initialises the matching details view model from SimpleIoc.Default,
 * then pushes its page. Loading and selection share IsBusy, so a selection is ignored while either
 * is running. Activate starts a reload; Deactivate only clears the busy flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using MvvmHelpers.Commands;
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Model.UserActivity;
using Talsalia.Resource;
using Talsalia.Service.Dto.UserActivity;
using Talsalia.Service.Interface;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Device = Xamarin.Forms.Device;

namespace Talsalia.ViewModel.Profile
{
    public class HistoryViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;
        private readonly IParkingService _parkingService;
        private readonly IOpenEndedParkingService _openEndedParkingService;
        private readonly IChargerService _chargerService;
        private readonly IPassService _passService;
        private readonly IStreetParkingService _streetParkingService;
        private readonly IVehicleService _vehicleService;
        private readonly IUserActivityService _userActivityService;
        /// <summary>
        /// Busy guard shared by ItemSelectAction and LoadDataAsync. While it is true,
        /// ItemSelectAction returns at once.
        /// </summary>
        private bool _isBusy;
        private bool _hasBookings;
        private bool _isListLoading;
        /// <summary>
        /// Status text for the empty list: the loading message, the no-history message or the
        /// load-failure message, set by LoadDataAsync.
        /// </summary>
        private string _placeHolderText;

        public bool IsBusy {
            get => _isBusy;
            private set => Set(() => IsBusy, ref _isBusy, value);
        }

        public bool HasBookings
        {
            get => _hasBookings;
            private set => Set(() => HasBookings, ref _hasBookings, value);
        }

        public bool IsListLoading
        {
            get => _isListLoading;
            private set => Set(() => IsListLoading, ref _isListLoading, value);
        }

        public string PlaceHolderText
        {
            get => _placeHolderText;
            set => Set(() => PlaceHolderText, ref _placeHolderText, value);
        }

        /// <summary>
        /// Holds a mix of ParkingItemRowModel, ChargingProcessItemRowModel, PassItemRowModel and
        /// StreetParkingItemRowModel. LoadDataAsync clears and refills this same instance and never
        /// assigns a new one, so bindings receive collection change notifications.
        /// </summary>
        public ObservableCollection<ObservableObject> Items { get; set; }

        public ICommand ItemSelectCommand { get; }


        public HistoryViewModel(
            INavigationService navigationService,
            IParkingService parkingService,
            IOpenEndedParkingService openEndedParkingService,
            IChargerService chargerService,
            IPassService passService,
            IStreetParkingService streetParkingService,
            IVehicleService vehicleService,
            IUserActivityService userActivityService)
        {
            _navigationService = navigationService;
            _parkingService = parkingService;
            _openEndedParkingService = openEndedParkingService;
            _chargerService = chargerService;
            _passService = passService;
            _streetParkingService = streetParkingService;
            _vehicleService = vehicleService;
            _userActivityService = userActivityService;
            Items = new ObservableCollection<ObservableObject>();
            // The command receives the selected row as an untyped object. ItemSelectAction works
            // out which kind of row it is.
            ItemSelectCommand = new AsyncCommand<object>(ItemSelectAction);
        }

        private async Task ItemSelectAction(object selectedItem)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                // A row of any other type matches no case and does nothing. The finally block
                // still clears IsBusy.
                switch (selectedItem)
                {
                    case ParkingItemRowModel parkingItem:
                        // PassId is checked first, so a parking paid with a pass always opens pass
                        // reservation details, even when PlannedEnd is null. This branch logs no
                        // analytics event.
                        if (parkingItem.PassId != null)
                        {
                            await DisplayPassReservation(parkingItem.ReservationId);
                        }
                        else if (parkingItem.PlannedEnd == null)
                        {
                            // Reached only when there is no pass and no planned end. The row is
                            // treated as an open-ended reservation and loaded from the open-ended
                            // parking service.
                            Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectOpenEndedReservation,
                                new Dictionary<string, string>
                                {
                                    {"ReservationId", parkingItem.ReservationId.ToString()}
                                }
                            );
                            await DisplayOpenEndedReservation(parkingItem.ReservationId);
                        }
                        else
                        {
                            // A planned end is present, so this is a fixed-term reservation served
                            // by the regular parking service.
                            Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectReservation,
                                new Dictionary<string, string>
                                {
                                    {"ReservationId", parkingItem.ReservationId.ToString()}
                                }
                            );
                            await DisplayReservation(parkingItem.ReservationId);
                        }

                        break;
                    case PassItemRowModel passItem:
                        Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectPass,
                            new Dictionary<string, string>
                            {
                                {"PassId", passItem.PassId.ToString()}
                            }
                        );
                        await DisplayPass(passItem.PassId);
                        break;
                    case ChargingProcessItemRowModel chargingItem:
                        Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectCharging,
                            new Dictionary<string, string>
                            {
                                {"ChargingProcessId", chargingItem.ChargingProcessId.ToString()},
                                {"IsRunning", chargingItem.IsRunning.ToString()},
                            }
                        );
                        await DisplayCharging(chargingItem.ChargingProcessId);
                        break;
                    case StreetParkingItemRowModel streetParkingItem:
                        Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectStreetParking,
                            new Dictionary<string, string>
                            {
                                {"StreetParkingId", streetParkingItem.StreetParkingId.ToString()},
                                {"IsRunning", streetParkingItem.IsRunning.ToString()},
                            }
                        );
                        await DisplayStreetParking(streetParkingItem.StreetParkingId);
                        break;
                }
            }
            catch (Exception e)
            {
                // An exception from a service call, Init or navigation is reported to App Center
                // and swallowed. The user stays on this page with no message.
                Crashes.TrackError(e);
            }
            finally
            {
                // Cleared in every case so the next selection is not blocked.
                IsBusy = false;
            }
        }

        private async Task DisplayPass(long passId)
        {
            // carsModel stays null when the vehicle list is null and is still passed to Init.
            // Vehicles are fetched before the pass details, so if the details come back null that
            // fetch is unused and no navigation happens.
            ProfileCarsModel carsModel = null;
            var cars = await _vehicleService.GetVehicles(Settings.SessionTicket);
            if (cars != null)
                carsModel = new ProfileCarsModel(cars);

            var passDetails = await _passService.GetPassDetails(Settings.SessionTicket, passId);
            if (passDetails != null)
            {
                var passRowModel = new PassRowModel(passDetails);
                // The details view model is reset, fetched from SimpleIoc.Default and initialised
                // before the page is pushed. This same order is repeated in every Display method.
                ViewModelLocator.ResetViewModel<PassDetailsViewModel>(); 
                var vm = SimpleIoc.Default.GetInstance<PassDetailsViewModel>();
                vm.Init(passRowModel, carsModel);
                await _navigationService.PushAsync("PassDetailsDetailsPage");
            }
        }

        private async Task DisplayCharging(long chargingProcessId)
        {
            var result = await _chargerService.GetChargingProcessStatus(Settings.SessionTicket, chargingProcessId);
            // Unlike the other Display methods, this one also requires IsSuccessful. A failed
            // status result ends quietly without navigating.
            if (result != null && result.IsSuccessful)
            {
                ViewModelLocator.ResetViewModel<ChargingDetailsViewModel>(); 
                var vm = SimpleIoc.Default.GetInstance<ChargingDetailsViewModel>();
                vm.Init(result);
                await _navigationService.PushAsync("ChargingDetailsPage");
            }
        }
        
        private async Task DisplayReservation(long reservationId)
        {
            // A null result ends without navigation or any message.
            var bookingDetails = await _parkingService.GetReservationDetailsAsync(Settings.SessionTicket, reservationId);
            if (bookingDetails != null)
            {
                var model = new ReservationDetailsModel(bookingDetails);
                ViewModelLocator.ResetViewModel<BookingDetailsViewModel>(); 
                var vm = SimpleIoc.Default.GetInstance<BookingDetailsViewModel>();
                vm.Init(model);
                await _navigationService.PushAsync("BookingDetailsPage");
            }
        }

        private async Task DisplayOpenEndedReservation(long reservationId)
        {
            var bookingDetails = await _openEndedParkingService.GetReservationDetailsAsync(Settings.SessionTicket, reservationId);
            if (bookingDetails != null)
            {
                var model = new OpenEndedReservationDetailsModel(bookingDetails);
                ViewModelLocator.ResetViewModel<OpenEndedBookingDetailsViewModel>(); 
                var vm = SimpleIoc.Default.GetInstance<OpenEndedBookingDetailsViewModel>();
                vm.Init(model);
                await _navigationService.PushAsync("OpenEndedBookingDetailsPage");
            }
        }

        private async Task DisplayPassReservation(long reservationId)
        {
            // Asks the pass service for reservation details using the reservation ID, not the pass
            // ID used by DisplayPass.
            var passReservationDetails = await _passService.GetReservationDetails(Settings.SessionTicket, reservationId);
            if (passReservationDetails != null)
            {
                var model = new PassReservationDetailsModel(passReservationDetails);
                ViewModelLocator.ResetViewModel<PassBookingDetailsViewModel>(); 
                var vm = SimpleIoc.Default.GetInstance<PassBookingDetailsViewModel>();
                vm.Init(model);
                await _navigationService.PushAsync("PassBookingDetailsPage");
            }
        }

        private async Task DisplayStreetParking(long streetParkingId)
        {
            var streetParkingDetails = await _streetParkingService.GetStreetParkingDetailsAsync(Settings.SessionTicket, streetParkingId);
            if (streetParkingDetails != null)
            {
                ViewModelLocator.ResetViewModel<StreetParkingDetailsViewModel>(); 
                var vm = SimpleIoc.Default.GetInstance<StreetParkingDetailsViewModel>();
                // The details object from the service goes to Init as it is, without being wrapped
                // in a model class as the other Display methods do.
                vm.Init(streetParkingDetails);
                await _navigationService.PushAsync("StreetParkingDetailsPage");
            }
        }

        private async Task LoadDataAsync()
        {
            try
            {
                // Resets the view state before the fetch, so the loading text shows over an empty
                // list and stale rows disappear at once.
                IsBusy = true;
                IsListLoading = true;
                HasBookings = false;
                PlaceHolderText = Resource.TalsaliaResources.LoadingInProgress;
                Items.Clear();
                UserActivityDto data = await _userActivityService.GetUserHistory(Settings.SessionTicket);

                // A null response counts as "no history", not as a failure. The finally block
                // still clears both busy flags after this return.
                if (data == null)
                {
                    PlaceHolderText = TalsaliaResources.NoHistoryText;
                    HasBookings = false;
                    return;
                }
                var historyList = new List<ObservableObject>();
                // Each of the four lists is read without a null check. A null list makes Select
                // throw, which lands in the catch block and shows the failure text.
                historyList.AddRange(data.ParkingList.Select(parking => new ParkingItemRowModel(parking)));
                historyList.AddRange(data.ChargingProcessList.Select(chargingProcess => new ChargingProcessItemRowModel(chargingProcess)));
                historyList.AddRange(data.PassList.Select(pass => new PassItemRowModel(pass)));
                historyList.AddRange(data.StreetParkingList.Select(streetParking => new StreetParkingItemRowModel(streetParking)));
                if (historyList.Count > 0)
                {
                    // Sorting ascending with HistoryItemCompare puts undated rows first. Reverse
                    // then gives newest first with undated rows last. Example: dates T2, none, T1
                    // with T1 before T2 sort to none, T1, T2 and reverse to T2, T1, none.
                    // List.Sort is not stable, so rows with equal dates may appear in any order.
                    historyList.Sort(HistoryItemCompare);
                    historyList.Reverse(); // sort in descending order
                    foreach (var historyItem in historyList)
                    {
                        Items.Add(historyItem);
                    }
                }
                // HasBookings follows the final Items count. If all four lists were empty, the
                // no-history text replaces the loading text.
                if (Items.Count > 0)
                {
                    HasBookings = true;
                }
                else
                {
                    PlaceHolderText = TalsaliaResources.NoHistoryText;
                    HasBookings = false;
                }
            }
            catch (Exception e)
            {
                // HasBookings keeps the false set at the start of the load, because any exception
                // happens before it could be set to true. Items may be empty or only partly
                // filled.
                PlaceHolderText = TalsaliaResources.FailedToLoadHistoryText;
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
                IsListLoading = false;
            }
        }

        /// <summary>
        /// Comparison used by List.Sort. A null date ranks before any real date, two null dates
        /// compare equal, and two real dates compare chronologically.
        /// </summary>
        private static int HistoryItemCompare(object item1, object item2)
        {
            var item1Date = GetRelevantDate(item1);
            var item2Date = GetRelevantDate(item2);
            if (item1Date == null)
            {
                if (item2Date == null)
                {
                    return 0;
                }
                return -1;
            }

            return item2Date == null ? 1 : item1Date.Value.CompareTo(item2Date.Value);
        }

        /// <summary>
        /// Picks one date per row type. Parking uses its actual end, falling back to the planned
        /// end. A pass uses ValidTo. Charging and street parking use their end, falling back to the
        /// start. Any other type yields null and sorts as undated.
        /// </summary>
        private static DateTime? GetRelevantDate(object historyItem)
        {
            DateTime? relevantDate = null;
            switch (historyItem)
            {
                case ParkingItemRowModel parking:
                    relevantDate = parking.End ?? parking.PlannedEnd;
                    break;
                case PassItemRowModel pass:
                    relevantDate = pass.ValidTo;
                    break;
                case ChargingProcessItemRowModel chargingProcess:
                    relevantDate = chargingProcess.End ?? chargingProcess.Start;
                    break;
                case StreetParkingItemRowModel streetParking:
                    relevantDate = streetParking.End ?? streetParking.Start;
                    break;
            }

            return relevantDate;
        }

        /// <summary>
        /// The method is async void, so its caller cannot await it and gets control back before
        /// loading finishes. LoadDataAsync catches its own exceptions, so none escape from here.
        /// </summary>
        public async void Activate()
        {
            await LoadDataAsync();
        }

        public void Deactivate()
        {
            // Only the busy flag is cleared. A load that is still running carries on and will
            // still fill Items when it completes.
            IsBusy = false;
        }
    }
}
