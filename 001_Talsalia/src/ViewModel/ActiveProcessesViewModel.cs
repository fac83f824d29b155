/*
 * Backs a list of the user's current activities and opens a detail page for the one tapped.
 * Activate runs LoadDataAsync, which fetches everything with the session ticket and sorts it into
 * two groups in Items. The first group holds running items: started parkings, street parkings and
 * charging processes. The second holds passes and parkings without a start time. A tapped row goes
 * to BookingItemSelectAction, which picks a Display method by row type; each one fetches details,
 * resets and initialises the target view model from SimpleIoc, then pushes a page by name. IsBusy
 * is shared, so while a load or a selection runs, further selections are ignored.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using MvvmHelpers.Commands;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Model.UserActivity;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Device = Xamarin.Forms.Device;
using MessagingCenter = Xamarin.Forms.MessagingCenter;
using UserActivityDto = Talsalia.Service.Dto.UserActivity.UserActivityDto;
using ParkingItemDto = Talsalia.Service.Dto.UserActivity.ParkingItemDto;
using StreetParkingItemDto = Talsalia.Service.Dto.UserActivity.StreetParkingItemDto;
using ChargingProcessItemDto = Talsalia.Service.Dto.UserActivity.ChargingProcessItemDto;
using PassItemDto = Talsalia.Service.Dto.UserActivity.PassItemDto;

namespace Talsalia.ViewModel
{
    public class ActiveProcessesViewModel : ViewModelBase, INavigable
    {
        private readonly INavigationService _navigationService;
        private readonly IParkingService _parkingService;
        private readonly IOpenEndedParkingService _openEndedParkingService;
        private readonly IPassService _passService;
        private readonly IStreetParkingService _streetParkingService;
        private readonly IVehicleService _vehicleService;
        private readonly IUserActivityService _userActivityService;

        private bool _isBusy;
        private bool _isListLoading;
        /// <summary>
        /// Counter stamped on each load. Only the load whose stamp still matches may write results,
        /// the placeholder or the busy flags.
        /// </summary>
        private int _loadVersion;
        private bool _hasBookings;
        private string _placeHolderText;

        public ActiveProcessesViewModel(INavigationService navigationService, IParkingService parkingService, IOpenEndedParkingService openEndedParkingService, IPassService passService, IStreetParkingService streetParkingService, IVehicleService vehicleService, IUserActivityService userActivityService)
        {
            _navigationService = navigationService;
            _parkingService = parkingService;
            _openEndedParkingService = openEndedParkingService;
            _passService = passService;
            _streetParkingService = streetParkingService;
            _vehicleService = vehicleService;
            _userActivityService = userActivityService;

            // Items is created once and only cleared and refilled, never replaced, so bindings to
            // it stay attached.
            Items = new ObservableCollection<GroupedActivityItemRowModel>();

            BookingItemSelectCommand = new AsyncCommand<object>(BookingItemSelectAction);
        }

        public bool IsBusy 
        { 
            get => _isBusy;

            private set => Set(() => IsBusy, ref _isBusy, value); 
        }

        public bool IsListLoading
        {
            get => _isListLoading;

            private set => Set(() => IsListLoading, ref _isListLoading, value);
        }

        public ObservableCollection<GroupedActivityItemRowModel> Items { get; }

        public bool HasBookings
        {
            get => _hasBookings;

            private set => Set(() => HasBookings, ref _hasBookings, value);
        }

        public string PlaceHolderText
        {
            get => _placeHolderText;

            private set => Set(() => PlaceHolderText, ref _placeHolderText, value);
        }

        public ICommand BookingItemSelectCommand { get; }

        private async Task LoadDataAsync()
        {
            var ongoingGroup = new GroupedActivityItemRowModel { LongName = TalsaliaResources.OngoingBookings };
            var entrancePermissionsGroup = new GroupedActivityItemRowModel { LongName = TalsaliaResources.ValidPasses };
            // The stamp is taken before the first await, so a call started meanwhile raises the
            // counter. For example, load A takes 1 and load B takes 2; when A's data arrives, A
            // returns without touching Items.
            var version = ++_loadVersion;

            try
            {
                IsBusy = true;
                IsListLoading = true;
                HasBookings = false;
                PlaceHolderText = TalsaliaResources.LoadingInProgress;
                // The list and placeholder are reset before the request, so while it runs the page
                // shows an empty list with the loading text.
                Items.Clear();

                var data = await _userActivityService.GetUserCurrentActivities(Settings.SessionTicket);

                // A newer load has started meanwhile; only that one fills the list.
                if (version != _loadVersion)
                    return;

                // A null response is treated like an empty one: no groups are added and the
                // no-activities placeholder is shown.
                if (data == null)
                {
                    PlaceHolderText = TalsaliaResources.NoActiveProcessesText;
                    HasBookings = false;
                    return;
                }

                // Parkings are split on Start. Those with a start time count as ongoing, and those
                // without go to the passes group further down. A null list inside the response
                // throws here or in a loop below and ends in the failure placeholder.
                var ongoingParkings = data.ParkingList.Where(parking => parking.Start.HasValue);

                foreach (ParkingItemDto parking in ongoingParkings)
                {
                    ongoingGroup.Add(new ParkingItemRowModel(parking));
                }

                foreach (StreetParkingItemDto streetParking in data.StreetParkingList)
                {
                    ongoingGroup.Add(new StreetParkingItemRowModel(streetParking));
                }

                foreach (ChargingProcessItemDto charging in data.ChargingProcessList)
                {
                    ongoingGroup.Add(new ChargingProcessItemRowModel(charging));
                }

                foreach (PassItemDto pass in data.PassList)
                {
                    entrancePermissionsGroup.Add(new PassItemRowModel(pass));
                }

                var passReservations = data.ParkingList.Where(parking => !parking.Start.HasValue);
                foreach (ParkingItemDto parking in passReservations)
                {
                    entrancePermissionsGroup.Add(new ParkingItemRowModel(parking));
                }

                // Groups are added only after both are fully built, and only when they are
                // non-empty. A failure midway therefore leaves Items empty. For example, two
                // started parkings and one charging process with no passes give a single group of
                // three rows.
                if (ongoingGroup.Count > 0)
                {
                    Items.Add(ongoingGroup);
                }

                if (entrancePermissionsGroup.Count > 0)
                {
                    Items.Add(entrancePermissionsGroup);
                }

                // HasBookings is set true only when at least one group was added; otherwise the
                // no-activities text replaces the loading text.
                if (ongoingGroup.Count > 0 || entrancePermissionsGroup.Count > 0)
                {
                    HasBookings = true;
                }
                else
                {
                    PlaceHolderText = TalsaliaResources.NoActiveProcessesText;
                    HasBookings = false;
                }
            }
            catch (Exception ex)
            {
                // A superseded load still reports its error but leaves the placeholder to the
                // newer load. HasBookings stays false from the reset at the start.
                if (version == _loadVersion)
                    PlaceHolderText = TalsaliaResources.FailedToLoadActiveProcessesText;
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            finally
            {
                // Only the current load clears the flags, so an older load that finishes late
                // cannot end the newer load's busy state.
                if (version == _loadVersion)
                {
                    IsBusy = false;
                    IsListLoading = false;
                }
            }
        }

        /// <summary>
        /// Returns at once while IsBusy is set. IsBusy is held for the whole fetch and navigation
        /// and cleared in finally, even on error. A null selection or any other row type matches no
        /// case and does nothing.
        /// </summary>
        private async Task BookingItemSelectAction(object selectedItem)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                switch (selectedItem)
                {
                    case ParkingItemRowModel parkingItem:
                        // Checks run in order. A PassId makes the row a pass reservation whatever
                        // its PlannedEnd. Without one, a missing planned end means open-ended, and
                        // a row with a planned end is a fixed reservation.
                        if (parkingItem.PassId.HasValue)
                        {
                            await DisplayPassReservation(parkingItem.ReservationId);
                        }
                        else if (!parkingItem.PlannedEnd.HasValue)
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectOpenEndedReservation, new Dictionary<string, string>
                            {
                                { "ReservationId", parkingItem.ReservationId.ToString() }
                            });

                            await DisplayOpenEndedReservation(parkingItem.ReservationId);
                        }
                        else
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectReservation, new Dictionary<string, string>
                            {
                                { "ReservationId", parkingItem.ReservationId.ToString() }
                            });

                            await DisplayReservation(parkingItem.ReservationId);
                        }
                        break;

                    case PassItemRowModel passItem:
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectPass, new Dictionary<string, string>
                        {
                            { "PassId", passItem.PassId.ToString() }
                        });

                        await DisplayPass(passItem.PassId);
                        break;

                    case ChargingProcessItemRowModel chargingItem:
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectCharging, new Dictionary<string, string>
                        {
                            { "ChargingProcessId", chargingItem.ChargingProcessId.ToString() },
                            { "IsRunning", chargingItem.IsRunning.ToString() }
                        });

                        await DisplayCharging(chargingItem.ChargingProcessId);
                        break;

                    case StreetParkingItemRowModel streetParkingItem:
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectStreetParking, new Dictionary<string, string>
                        {
                            { "StreetParkingId", streetParkingItem.StreetParkingId.ToString() },
                            { "IsRunning", streetParkingItem.IsRunning.ToString() }
                        });

                        await DisplayStreetParking(streetParkingItem.StreetParkingId);
                        break;
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task DisplayPass(long passId)
        {
            // Vehicles are fetched first. If that returns null, Init receives a null vehicle model
            // and the pass is still shown.
            ProfileCarsModel model = null;
            ProfileVehiclesDto cars = await _vehicleService.GetVehicles(Settings.SessionTicket);
            if (cars != null)
            {
                model = new ProfileCarsModel(cars);
            }

            PassDto passDetails = await _passService.GetPassDetails(Settings.SessionTicket, passId);

            // Without pass details nothing is shown and the call returns quietly. The other
            // Display methods behave the same way on a null result.
            if (passDetails != null)
            {
                PassRowModel passRowModel = new PassRowModel(passDetails);
                // The order is reset, fetch, Init, then push, so the view model is fully set up
                // before navigation starts. The other Display methods follow the same order.
                ViewModelLocator.ResetViewModel<PassDetailsViewModel>();
                PassDetailsViewModel vm = SimpleIoc.Default.GetInstance<PassDetailsViewModel>();
                vm.Init(passRowModel, model);

                await _navigationService.PushAsync("PassDetailsDetailsPage");
            }
        }

        private async Task DisplayCharging(long chargingProcessId)
        {
            // No details are fetched here; only the id is handed over before the push.
            ViewModelLocator.ResetViewModel<OngoingChargingViewModel>();
            OngoingChargingViewModel vm = SimpleIoc.Default.GetInstance<OngoingChargingViewModel>();
            vm.ChargingProcessId = chargingProcessId;

            await _navigationService.PushAsync("OngoingChargingPage");
        }

        private async Task DisplayReservation(long reservationId)
        {
            ReservationDetailsDto bookingDetails = await _parkingService.GetReservationDetailsAsync(Settings.SessionTicket, reservationId);
            if (bookingDetails == null)
                return;

            ReservationDetailsModel model = new ReservationDetailsModel(bookingDetails);
            // A reservation that is started, not ended and not cancelled counts as running and
            // opens the ongoing page. Anything else opens the details page, for example one that
            // was started and then cancelled.
            if (bookingDetails.Start.HasValue && !bookingDetails.End.HasValue && !bookingDetails.CancellationDate.HasValue)
            {
                ViewModelLocator.ResetViewModel<OngoingParkingViewModel>();
                OngoingParkingViewModel vm = SimpleIoc.Default.GetInstance<OngoingParkingViewModel>();
                vm.Init(model);

                await _navigationService.PushAsync("OngoingParkingPage");
            }
            else
            {
                ViewModelLocator.ResetViewModel<BookingDetailsViewModel>();
                BookingDetailsViewModel vm = SimpleIoc.Default.GetInstance<BookingDetailsViewModel>();
                vm.Init(model);

                await _navigationService.PushAsync("BookingDetailsPage");
            }
        }

        private async Task DisplayOpenEndedReservation(long reservationId)
        {
            var bookingDetails = await _openEndedParkingService.GetReservationDetailsAsync(Settings.SessionTicket, reservationId);
            if (bookingDetails == null)
                return;

            var model = new OpenEndedReservationDetailsModel(bookingDetails);

            // Bikes get their own ongoing page; every other car type uses the open-ended one.
            if (bookingDetails.CarType == CarType.BIKE)
            {
                ViewModelLocator.ResetViewModel<OngoingBikeParkingViewModel>();
                OngoingBikeParkingViewModel vm = SimpleIoc.Default.GetInstance<OngoingBikeParkingViewModel>();
                vm.Init(model);

                await _navigationService.PushAsync("OngoingBikeParkingPage");
            }
            else
            {
                ViewModelLocator.ResetViewModel<OpenEndedOngoingParkingViewModel>();
                OpenEndedOngoingParkingViewModel vm = SimpleIoc.Default.GetInstance<OpenEndedOngoingParkingViewModel>();
                vm.Init(model);
                await _navigationService.PushAsync("OpenEndedOngoingParkingPage");
            }
        }

        private async Task DisplayPassReservation(long reservationId)
        {
            PassReservationDetailsDto passReservationDetails = await _passService.GetReservationDetails(Settings.SessionTicket, reservationId);
            if (passReservationDetails != null)
            {
                PassReservationDetailsModel model = new PassReservationDetailsModel(passReservationDetails);

                ViewModelLocator.ResetViewModel<PassOngoingParkingViewModel>();
                PassOngoingParkingViewModel vm = SimpleIoc.Default.GetInstance<PassOngoingParkingViewModel>();
                vm.Init(model);

                await _navigationService.PushAsync("PassOngoingParkingPage");
            }
        }

        private async Task DisplayStreetParking(long streetParkingId)
        {
            StreetParkingDetailsDto streetParkingDetails = await _streetParkingService.GetStreetParkingDetailsAsync(Settings.SessionTicket, streetParkingId);
            if (streetParkingDetails != null)
            {
                ViewModelLocator.ResetViewModel<StreetParkingOngoingParkingViewModel>();
                StreetParkingOngoingParkingViewModel vm = SimpleIoc.Default.GetInstance<StreetParkingOngoingParkingViewModel>();
                vm.Init(streetParkingDetails);

                await _navigationService.PushAsync("StreetParkingOngoingParkingPage");
            }
        }

        /// <summary>
        /// Activate is async void, so callers cannot await it. LoadDataAsync catches its own
        /// errors, so the Android page-selected message is still sent after a failed load, once
        /// loading has ended.
        /// </summary>
        public async void Activate()
        {
            await LoadDataAsync();

            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Send(new PageSelectedMessage { SelectedPageName = "ActiveProcessesPage" }, "PageSelected");
            }
        }

        public void Deactivate()
        {
            // Only IsBusy is cleared on leaving. Items, the placeholder and IsListLoading keep
            // their values until the next Activate reloads.
            IsBusy = false;
        }
    }
}
