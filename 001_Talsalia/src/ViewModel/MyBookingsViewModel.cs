/*
 * Builds the grouped list behind the user's bookings page and opens the matching detail page when
 * a row is tapped. LoadDataAsync fetches reservations, street parkings, charging processes and
 * passes in one service call, sorts them into an ongoing group, a valid-passes-and-upcoming group
 * and a history group, and refills the shared MyBookingsItems collection. BookingItemSelectAction
 * checks the row's type and state, fetches details from the matching service, resets and
 * initialises the target view model through the IoC container, and pushes a page by name. A
 * version counter lets only the newest load write the list and clear the busy flags, and IsBusy
 * stops a selection from starting while another selection or a load is running. Activate starts a
 * fresh load each time the page is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using Xamarin.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System.Collections.ObjectModel;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Talsalia.Resource;
using Talsalia.Helpers;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Talsalia.Messages;
using Talsalia.Model;

namespace Talsalia.ViewModel
{
    public class MyBookingsViewModel : ViewModelBase, INavigable
    {
        #region private fields
        private readonly INavigationService _navigationService;
        private readonly IParkingService _parkingService;
        private readonly IOpenEndedParkingService _openEndedParkingService;
        private readonly IChargerService _chargerService;
        private readonly IPassService _passService;
        private readonly IStreetParkingService _streetParkingService;
        private readonly IProfileService _profileService;
        /// <summary>
        /// Set both by loads and by item selection; while true, taps on rows are ignored.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Set only by loads; it is also the CanExecute condition of RefreshCommand, so refresh is
        /// offered only while no load is marked as running.
        /// </summary>
        private bool _isListLoading;
        /// <summary>
        /// Incremented at the start of every load; a load whose captured number no longer matches
        /// has been overtaken and must not touch the list or the flags.
        /// </summary>
        private int _loadVersion;
        /// <summary>
        /// One collection instance lives for the whole view model; loads clear and refill it
        /// instead of replacing it, so the binding keeps the same object.
        /// </summary>
        private ObservableCollection<GroupedMyBookingsItemRowModel> _myBookingsItems;
        private bool _hasBookings;
        /// <summary>
        /// Shared status text: the loading message during a load, then the empty-list or failure
        /// message when a load ends that way.
        /// </summary>
        private string _loadingInProgressText;
        #endregion
        #region public binding properties
        /// <summary>
        /// Display booking command
        /// </summary>
        public ICommand BookingItemSelectCommand { get; private set; }

        /// <summary>
        /// Refresh command
        /// </summary>
        public ICommand RefreshCommand { get; private set; }
        #endregion

        /// <summary>
        /// Receives every service through the container; each Display method uses one of them to
        /// fetch details for its row type.
        /// </summary>
        public MyBookingsViewModel(INavigationService navigationService, IParkingService parkingService, IOpenEndedParkingService openEndedParkingService, IChargerService chargerService, IPassService passService, IStreetParkingService streetParkingService, IProfileService profileService)
        {
            // services
            _navigationService = navigationService;
            _parkingService = parkingService;
            _openEndedParkingService = openEndedParkingService;
            _chargerService = chargerService;
            _passService = passService;
            _streetParkingService = streetParkingService;
            _profileService = profileService;

            // init properties
            _myBookingsItems = new ObservableCollection<GroupedMyBookingsItemRowModel>();

            // init command
            BookingItemSelectCommand = new RelayCommand<object>(BookingItemSelectAction);
            // The lambda is read whenever the command asks whether it can run, so refresh is
            // unavailable while IsListLoading is true.
            RefreshCommand = new RelayCommand(RefreshAction, () => !IsListLoading);
        }

        #region public properties
        public bool IsBusy
        {
            get { return _isBusy; }
            private set { Set(() => IsBusy, ref _isBusy, value); }
        }

        public bool IsListLoading
        {
            get => _isListLoading;
            private set => Set(() => IsListLoading, ref _isListLoading, value);
        }

        public ObservableCollection<GroupedMyBookingsItemRowModel> MyBookingsItems
        {
            get => _myBookingsItems;
            private set => Set(() => MyBookingsItems, ref _myBookingsItems, value);
        }

        public bool HasBookings
        {
            get => _hasBookings;
            private set => Set(() => HasBookings, ref _hasBookings, value);
        }

        public string LoadingInProgressText
        {
            get => _loadingInProgressText;
            private set => Set(() => LoadingInProgressText, ref _loadingInProgressText, value);
        }
        #endregion

        #region privates
        /// <summary>
        /// Async void because it is a command handler; LoadDataAsync catches its own exceptions, so
        /// nothing escapes here.
        /// </summary>
        private async void RefreshAction()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// Each call takes a new version number before its first await, so the last call to start
        /// wins. Example: load 1 takes version 1 and waits; a refresh starts load 2 with version 2
        /// and clears the list; load 1 then returns, sees 1 against 2, returns early, and in
        /// finally leaves IsBusy and IsListLoading for load 2 to clear.
        /// </summary>
        public async Task LoadDataAsync()
        {
            // Read once so every filter below compares against the same moment.
            var now = DateTime.Now;
            var ongoingGroup = new GroupedMyBookingsItemRowModel
            {
                LongName = TalsaliaResources.OngoingBookings
            };
            var validPassesGroup = new GroupedMyBookingsItemRowModel
            {
                LongName = TalsaliaResources.ValidPasses
            };
            var historyGroup = new GroupedMyBookingsItemRowModel
            {
                LongName = TalsaliaResources.History
            };
            var version = ++_loadVersion;

            try
            {
                IsBusy = true;
                IsListLoading = true;
                HasBookings = false;
                LoadingInProgressText = TalsaliaResources.LoadingInProgress;

                // Cleared before the await, so the page shows an empty list with the loading text
                // while data is fetched.
                MyBookingsItems.Clear();

                var data = await _parkingService.GetReservationsAndPassesAsync(Settings.SessionTicket);
                // A newer load has started meanwhile; only that one fills the list.
                if (version != _loadVersion)
                    return;
                // A null result counts as having no bookings, not as a failure.
                if (data == null)
                {
                    LoadingInProgressText = TalsaliaResources.NoBookingsLabelText;
                    HasBookings = false;
                    return;
                }

                var allBookings = data.Reservations;
                var allStreetParkings = data.StreetParkings;

                // ongoing

                var ongoingParkings = allBookings.Where(b => b.Start != null && b.End == null && b.CancellationDate == null).OrderByDescending(b => b.Start).ToList();
                // A street parking without an end is ongoing; sorted by start, newest first.
                var ongoingStreetParkings = allStreetParkings.Where(sp => !sp.End.HasValue).OrderByDescending(sp => sp.Start).ToList();
                // A charging process without an end time is ongoing; sorted by start, newest
                // first.
                var ongoingChargings = data.ChargingProcesses.Where(c => !c.ChargeEnd.HasValue).OrderByDescending(c => c.ChargeStart);

                // upcoming

                var upcomingBookings = allBookings.Where(b => (b.Start == null && (b.PlannedEnd > now) && b.CancellationDate == null)).OrderByDescending(b => b.PlannedStart).ToList();

                // history
                var recentBookings = allBookings.Where(b => !ongoingParkings.Select(op => op.ReservationId).Contains(b.ReservationId) && !upcomingBookings.Select(ub => ub.ReservationId).Contains(b.ReservationId)).OrderByDescending(b => b.PlannedStart).ToList();
                // Every street parking that is not ongoing, i.e. each one that has an end.
                var recentStreetParkings = allStreetParkings.Where(sp => !ongoingStreetParkings.Select(osp => osp.StreetParkingId).Contains(sp.StreetParkingId));
                // Chargings with an end time; this ordering and the others are lost, because the
                // whole history list is re-sorted below.
                var recentChargings = data.ChargingProcesses.Where(c => c.ChargeEnd.HasValue).OrderByDescending(c => c.ChargeEnd.Value);

                // ongoing parkings to rows
                foreach (var booking in ongoingParkings)
                {
                    ongoingGroup.Add(new ReservationRowModel(booking));
                }
                // ongoing streetparkings to rows
                foreach (var streetParking in ongoingStreetParkings)
                {
                    ongoingGroup.Add(new StreetParkingRowModel(streetParking));
                }
                // ongoing chargings to rows
                foreach (var charging in ongoingChargings)
                {
                    ongoingGroup.Add(new ChargingProcessRowModel(charging));
                }
                // passes to rows
                foreach (var pass in data.Passes.Where(p => !p.ValidTo.HasValue || p.ValidTo > now).ToList())
                {
                    validPassesGroup.Add(new PassRowModel(pass));
                }
                // upcoming reservation to rows
                foreach (var booking in upcomingBookings)
                {
                    // Upcoming reservations share the group with valid passes, after all of the
                    // passes.
                    validPassesGroup.Add(new ReservationRowModel(booking));
                }
                // recent bookings to rows
                var historyList = new List<object>();
                foreach (var booking in recentBookings)
                {
                    historyList.Add(new ReservationRowModel(booking));
                }
                // passes to rows
                foreach (var pass in data.Passes.Where(p => p.ValidTo <= now).ToList())
                {
                    historyList.Add(new PassRowModel(pass));
                }
                // recent chargings to rows
                foreach (var charging in recentChargings)
                {
                    historyList.Add(new ChargingProcessRowModel(charging));
                }
                // recent streetparkings to rows
                foreach (var streetParking in recentStreetParkings)
                {
                    historyList.Add(new StreetParkingRowModel(streetParking));
                }

                // Groups are added to the bound collection only once filled, and empty groups are
                // left out, so the page shows only groups with rows.
                if (ongoingGroup.Count > 0)
                {
                    MyBookingsItems.Add(ongoingGroup);
                }
                if (validPassesGroup.Count > 0)
                {
                    MyBookingsItems.Add(validPassesGroup);
                }
                if (historyList.Count > 0)
                {
                    // The comparer sorts ascending with undated items first; Reverse then puts the
                    // newest first and the undated last. Example: times t1 < t2 and one item
                    // without a date sort to [none, t1, t2] and reverse to [t2, t1, none].
                    historyList.Sort((item1, item2) => HistoryItemCompare(item1, item2));
                    historyList.Reverse();
                    historyGroup.AddRange(historyList);
                    MyBookingsItems.Add(historyGroup);
                }

                
                // Derived from the group counts; historyGroup is only filled when historyList had
                // items, so this matches the groups actually shown.
                if (ongoingGroup.Count > 0 || validPassesGroup.Count > 0 || historyGroup.Count > 0)
                {
                    HasBookings = true;
                }
                else
                {
                    LoadingInProgressText = TalsaliaResources.NoBookingsLabelText;
                    HasBookings = false;
                }

            }
            catch (Exception ex)
            {
                // Only the newest load may show the failure text; the error is reported either
                // way.
                if (version == _loadVersion)
                    LoadingInProgressText = TalsaliaResources.FailedToLoadBookingsLabelText;
                Crashes.TrackError(ex);
            }
            finally
            {
                // An overtaken load leaves the flags alone, so a load still in progress keeps
                // IsBusy and IsListLoading set.
                if (version == _loadVersion)
                {
                    IsBusy = false;
                    IsListLoading = false;
                }
            }
        }

        /// <summary>
        /// Orders two history rows by GetRelevantDate, ascending, treating a missing date as
        /// earlier than any date; two missing dates count as equal.
        /// </summary>
        private static int HistoryItemCompare(object item1, object item2)
        {
            var date1 = GetRelevantDate(item1);
            var date2 = GetRelevantDate(item2);
            if (!date1.HasValue && !date2.HasValue)
            {
                return 0;
            }
            if (!date1.HasValue)
            {
                return -1;
            }
            if (!date2.HasValue)
            {
                return 1;
            }
            return date1.Value.CompareTo(date2.Value);
        }

        /// <summary>
        /// Picks the date a history row is sorted by: ValidTo for passes, the end or else planned
        /// end for reservations, and the end or else start for charging and street parking rows.
        /// Each cast is tried in that order, and a row of none of the first three types is taken to
        /// be a street parking row.
        /// </summary>
        private static DateTime? GetRelevantDate(object historyItem)
        {
            DateTime? relevantDate;
            var passItem = historyItem as PassRowModel;
            var bookingItem = historyItem as ReservationRowModel;
            var chargingItem = historyItem as ChargingProcessRowModel;
            var streetParkingItem = historyItem as StreetParkingRowModel;
            if (passItem != null)
            {
                relevantDate = passItem.ValidTo;
            }
            else
            {
                if (bookingItem != null)
                {
                    relevantDate = bookingItem.End ?? bookingItem.PlannedEnd;
                }
                else
                {
                    if (chargingItem != null)
                    {
                        relevantDate = chargingItem.End ?? chargingItem.Start;
                    }
                    else
                    {
                        relevantDate = streetParkingItem.End ?? streetParkingItem.Start;
                    }
                }
            }

            return relevantDate;
        }

        /// <summary>
        /// Async void because it is a command handler, so every exception is caught below. The
        /// IsBusy check drops taps made while a load or another selection is still running, so one
        /// tap cannot push two detail pages.
        /// </summary>
        private async void BookingItemSelectAction(object selectedItem)
        {
            if (IsBusy)
                return;

            // Only one of the four casts succeeds for a row, and the branches below test them in
            // this order.
            var bookingItem = selectedItem as ReservationRowModel;
            var passItem = selectedItem as PassRowModel;
            var chargingItem = selectedItem as ChargingProcessRowModel;
            var streetParkingItem = selectedItem as StreetParkingRowModel;
            try
            {
                IsBusy = true;

                if (bookingItem != null)
                {
                    // A reservation tied to a pass goes to the pass flow whatever its planned end
                    // is; only reservations without a pass are split by PlannedEnd.
                    if (bookingItem.PassId != null)
                    {
                        await DisplayPassReservation(bookingItem);
                    }
                    else
                    {
                        // A missing planned end marks an open-ended reservation, which has its own
                        // service and pages.
                        if (bookingItem.PlannedEnd == null)
                        {
                            Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectOpenEndedReservation, new Dictionary<string, string> { { "ReservationId", bookingItem.ReservationId.ToString() } });
                            await DisplayOpenEndedReservation(bookingItem);
                        }
                        else
                        {
                            Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectReservation, new Dictionary<string, string> { { "ReservationId", bookingItem.ReservationId.ToString() } });
                            await DisplayReservation(bookingItem);
                        }
                    }
                }
                else if (passItem != null)
                {
                    Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectPass, new Dictionary<string, string> { { "PassId", passItem.PassId.ToString() } });
                    await DisplayPass(passItem);
                }
                else if (chargingItem != null)
                {
                    Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectCharging, new Dictionary<string, string> { { "ChargingProcessId", chargingItem.ChargingProcessId.ToString() }, { "IsRunning", chargingItem.IsRunning.ToString() } });
                    await DisplayCharging(chargingItem);
                }
                else if (streetParkingItem != null)
                {
                    Analytics.TrackEvent(AppCenterMessages.MyBookingsSelectStreetParking, new Dictionary<string, string> { { "StreetParkingId", streetParkingItem.StreetParkingId.ToString() }, { "IsRunning", streetParkingItem.IsRunning.ToString() } });
                    await DisplayStreetParking(streetParkingItem);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Reset even when navigation failed or no branch matched, so the list accepts taps
                // again.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the profile's cars for the pass details page. When the call returns null the page
        /// is still opened, with a null car model.
        /// </summary>
        private async Task DisplayPass(PassRowModel passItem)
        {
            // fetch car list for the details view
            ProfileCarsModel model = null;
            var cars = await _profileService.GetProfileCarsAsync(Settings.SessionTicket);
            if (cars != null)
            {
                model = new ProfileCarsModel(cars);
            }

            // init details view
            ViewModelLocator.ResetViewModel<PassDetailsViewModel>();
            var vm = SimpleIoc.Default.GetInstance<PassDetailsViewModel>();
            vm.Init(passItem, model);
            await _navigationService.PushAsync("PassDetailsDetailsPage");
        }

        private async Task DisplayCharging(ChargingProcessRowModel chargingItem)
        {
            // A running charge opens the live page with only its id; no details are fetched here.
            if(chargingItem.IsRunning)
            {
                ViewModelLocator.ResetViewModel<OngoingChargingViewModel>();
                var vm = SimpleIoc.Default.GetInstance<OngoingChargingViewModel>();
                vm.ChargingProcessId = chargingItem.ChargingProcessId;
                await _navigationService.PushAsync("OngoingChargingPage");
            }
            else
            {
                // fetch charging details
                var result = await _chargerService.GetChargingProcessStatus(Settings.SessionTicket, chargingItem.ChargingProcessId);
                if (result != null && result.IsSuccessful)
                {
                    // init details view
                    ViewModelLocator.ResetViewModel<ChargingDetailsViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<ChargingDetailsViewModel>();
                    vm.Init(result);
                    await _navigationService.PushAsync("ChargingDetailsPage");
                }
            }
        }

        /// <summary>
        /// Fetches the reservation from the parking service; a null result opens nothing.
        /// </summary>
        private async Task DisplayReservation(ReservationRowModel bookingItem)
        {
            // fetch booking details
            var bookingDetails = await _parkingService.GetReservationDetailsAsync(Settings.SessionTicket, bookingItem.ReservationId);
            if (bookingDetails != null)
            {
                // init details view
                var model = new ReservationDetailsModel(bookingDetails);
                // Chooses the page from the freshly fetched details with the same ongoing rule
                // LoadDataAsync uses, so a reservation that ended since the list was built opens
                // its details page instead.
                if (bookingDetails.Start != null && bookingDetails.End == null && bookingDetails.CancellationDate == null)
                {
                    ViewModelLocator.ResetViewModel<OngoingParkingViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<OngoingParkingViewModel>();
                    vm.Init(model);
                    await _navigationService.PushAsync("OngoingParkingPage");
                }
                else
                {
                    ViewModelLocator.ResetViewModel<BookingDetailsViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<BookingDetailsViewModel>();
                    vm.Init(model);
                    await _navigationService.PushAsync("BookingDetailsPage");
                }
            }
        }

        /// <summary>
        /// Same flow as DisplayReservation, but through the open-ended parking service and its own
        /// models and pages.
        /// </summary>
        private async Task DisplayOpenEndedReservation(ReservationRowModel bookingItem)
        {
            // fetch booking details
            var bookingDetails = await _openEndedParkingService.GetReservationDetailsAsync(Settings.SessionTicket, bookingItem.ReservationId);
            if (bookingDetails != null)
            {
                // init details view
                var model = new OpenEndedReservationDetailsModel(bookingDetails);
                // Only the end decides whether it is ongoing here; start and cancellation are not
                // checked.
                if (bookingDetails.End == null)
                {
                    // Ongoing bike parkings have their own page; every other car type uses the
                    // open-ended ongoing page.
                    if (bookingDetails.CarType == CarType.BIKE)
                    {
                        ViewModelLocator.ResetViewModel<OngoingBikeParkingViewModel>();
                        var vm = SimpleIoc.Default.GetInstance<OngoingBikeParkingViewModel>();
                        vm.Init(model);
                        await _navigationService.PushAsync("OngoingBikeParkingPage");
                    }
                    else
                    {
                        ViewModelLocator.ResetViewModel<OpenEndedOngoingParkingViewModel>();
                        var vm = SimpleIoc.Default.GetInstance<OpenEndedOngoingParkingViewModel>();
                        vm.Init(model);
                        await _navigationService.PushAsync("OpenEndedOngoingParkingPage");
                    }
                }
                else
                {
                    ViewModelLocator.ResetViewModel<OpenEndedBookingDetailsViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<OpenEndedBookingDetailsViewModel>();
                    vm.Init(model);
                    await _navigationService.PushAsync("OpenEndedBookingDetailsPage");
                }
            }
        }
        /// <summary>
        /// Reservations made with a pass are fetched from the pass service; a null result opens
        /// nothing.
        /// </summary>
        private async Task DisplayPassReservation(ReservationRowModel bookingItem)
        {
            // fetch booking details
            var passReservationDetails = await _passService.GetReservationDetails(Settings.SessionTicket, bookingItem.ReservationId);
            if (passReservationDetails != null)
            {
                // init details view
                var model = new PassReservationDetailsModel(passReservationDetails);
                // no end yet means the parking is still ongoing
                if (passReservationDetails.End == null)
                {
                    ViewModelLocator.ResetViewModel<PassOngoingParkingViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<PassOngoingParkingViewModel>();
                    vm.Init(model);
                    await _navigationService.PushAsync("PassOngoingParkingPage");
                }
                else
                {
                    ViewModelLocator.ResetViewModel<PassBookingDetailsViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<PassBookingDetailsViewModel>();
                    vm.Init(model);
                    await _navigationService.PushAsync("PassBookingDetailsPage");
                }
            }
        }

        /// <summary>
        /// Fetches the street parking again and picks the live or the details page from the fetched
        /// end time, not from the row.
        /// </summary>
        private async Task DisplayStreetParking(StreetParkingRowModel streetParkingItem)
        {
            // fetch streetParking details
            var streetParkingDetails = await _streetParkingService.GetStreetParkingDetailsAsync(Settings.SessionTicket, streetParkingItem.StreetParkingId);
            if (streetParkingDetails != null)
            {
                if (!streetParkingDetails.End.HasValue)
                {
                    // init details view
                    ViewModelLocator.ResetViewModel<StreetParkingOngoingParkingViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<StreetParkingOngoingParkingViewModel>();
                    vm.Init(streetParkingDetails);
                    await _navigationService.PushAsync("StreetParkingOngoingParkingPage");
                }
                else
                {
                    ViewModelLocator.ResetViewModel<StreetParkingDetailsViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<StreetParkingDetailsViewModel>();
                    vm.Init(streetParkingDetails);
                    await _navigationService.PushAsync("StreetParkingDetailsPage");
                }
            }
        }
        #endregion

        #region INavigable

        /// <summary>
        /// Adds nothing to the base cleanup; the collection and the fields stay as they are.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// Reloads on every activation, so the list is rebuilt each time the page is shown. On
        /// Android it then sends a PageSelected message naming this page, only after the load has
        /// finished.
        /// </summary>
        public async void Activate()
        {
            await LoadDataAsync();
            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Send(new PageSelectedMessage { SelectedPageName = "MyBookingsPage" }, "PageSelected");
            }
        }

        /// <summary>
        /// Clears IsBusy so a flag still set when leaving the page does not block taps on return;
        /// IsListLoading is left as it is.
        /// </summary>
        public void Deactivate()
        {
            IsBusy = false;
        }
        #endregion
    }
}
