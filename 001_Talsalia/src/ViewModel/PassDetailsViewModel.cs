/*
 * Shows one pass and the actions a holder can take on it. Init copies a PassRowModel into bindable
 * state: pinned flag, time-restriction flag, which of four icons is selected, and the user's cars
 * mapped to Car items with the current one chosen. User actions then call IPassService: opening
 * the gate, which on success fills a fresh PassOpenGateViewModel and pushes its page, saving the
 * pinned state and saving the chosen icon; other commands open external maps or contact support.
 * IsBusy is the shared guard: each service action returns early while it is set, sets it around
 * the awaited call, and clears it in finally. Service failures are shown through IDialogService
 * and exceptions go to Crashes.TrackError.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Xamarin.Forms;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    public class PassDetailsViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly IPassService _passService;
        readonly IDialogService _dialogService;
        readonly IDialer _dialerService;

        bool _isBusy;
        PassRowModel _passData;
        ObservableCollection<Car> _carList;
        Car _currentCar;
        bool _hasCar;
        bool _isPinned;
        bool _hasTimeRestriction;
        string _errorMessage;

        bool _icon1Selected;
        bool _icon2Selected;
        bool _icon3Selected;
        bool _icon4Selected;

        public ICommand OpenGateCommand { get; private set; }
        public ICommand ChangeIconCommand { get; private set; }
        public ICommand NavigateToLotCommand { get; private set; }
        public ICommand MailToCompanyCustomerServiceCommand { get; private set; }
        public ICommand CallCompanyCustomerServiceCommand { get; private set; }

        public PassDetailsViewModel(INavigationService navigationService, IPassService passService, IDialogService dialogService, IDialer dialerService)
        {
            _navigationService = navigationService;
            _passService = passService;
            _dialogService = dialogService;
            _dialerService = dialerService;

            _carList = new ObservableCollection<Car>();

            // OpenGate, ChangeIcon and NavigateToLot are disabled while IsBusy; mail and call stay
            // enabled.
            OpenGateCommand = new RelayCommand(OpenGateAction, () => !IsBusy);
            ChangeIconCommand = new RelayCommand<PassIcon>(ChangeIconAction, selectedIcon => !IsBusy);
            NavigateToLotCommand = new RelayCommand(NavigateToLotAction, () => !IsBusy);
            MailToCompanyCustomerServiceCommand = new RelayCommand(MailToCompanyCustomerServiceAction);
            CallCompanyCustomerServiceCommand = new RelayCommand(CallCompanyCustomerServiceAction);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Only OpenGateCommand is told to re-evaluate when IsBusy changes; the other
                // busy-guarded actions also check IsBusy themselves on entry.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    OpenGateCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public PassRowModel PassData
        {
            get => _passData;
            private set => Set(() => PassData, ref _passData, value);
        }

        public ObservableCollection<Car> CarList
        {
            get => _carList;
            set => Set(() => CarList, ref _carList, value);
        }

        public Car CurrentCar
        {
            get => _currentCar;
            set => Set(() => CurrentCar, ref _currentCar, value);
        }

        public bool HasCar
        {
            get => _hasCar;
            set => Set(() => HasCar, ref _hasCar, value);
        }

        public bool IsPinned
        {
            get => _isPinned;
            set
            {
                // A real change of the flag starts a server save; assigning the same value makes
                // Set return false and sends nothing.
                if (Set(() => IsPinned, ref _isPinned, value))
                {
                    SavePinnedState();
                }
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => Set(() => ErrorMessage, ref _errorMessage, value);
        }

        public bool HasTimeRestriction
        {
            get => _hasTimeRestriction;
            set => Set(() => HasTimeRestriction, ref _hasTimeRestriction, value);
        }


        public bool Icon1Selected
        {
            get => _icon1Selected;
            set => Set(() => Icon1Selected, ref _icon1Selected, value);
        }

        public bool Icon2Selected
        {
            get => _icon2Selected;
            set => Set(() => Icon2Selected, ref _icon2Selected, value);
        }

        public bool Icon3Selected
        {
            get => _icon3Selected;
            set => Set(() => Icon3Selected, ref _icon3Selected, value);
        }

        public bool Icon4Selected
        {
            get => _icon4Selected;
            set => Set(() => Icon4Selected, ref _icon4Selected, value);
        }

        /// <summary>
        /// The null check short-circuits, so HasSupportContact is read only when Company exists.
        /// </summary>
        public bool HasCompanyAndSupport => this.PassData.Company != null && this.PassData.Company.HasSupportContact;

        public void Init(PassRowModel passData, ProfileCarsModel carModel)
        {
            try
            {
                // IsBusy is raised before IsPinned is assigned, so the IsPinned setter's
                // SavePinnedState call returns immediately and loading a pass does not send its
                // own pinned state back to the server.
                IsBusy = true;

                PassData = passData;
                IsPinned = passData.IsPinned;
                // A pass has a time restriction exactly when PassUsageRestriction is non-null.
                HasTimeRestriction = passData.PassUsageRestriction != null;
                
                // Each flag compares the pass's icon file name with one icon's image name; if the
                // name matches none of the four, all flags are false.
                this.Icon1Selected = passData.IconFileName == PassIconExtensions.ToImageName(PassIcon.Home);
                this.Icon2Selected = passData.IconFileName == PassIconExtensions.ToImageName(PassIcon.Work);
                this.Icon3Selected = passData.IconFileName == PassIconExtensions.ToImageName(PassIcon.Custom1);
                this.Icon4Selected = passData.IconFileName == PassIconExtensions.ToImageName(PassIcon.Custom2);

                // Each profile car is copied into a new Car item; the items are added to the
                // existing CarList rather than replacing the collection.
                if (carModel != null && carModel.CarList != null && carModel.CarList.Count > 0)
                {
                    foreach (var car in carModel.CarList)
                    {
                        CarList.Add(new Car
                        {
                            CarId = car.CarId,
                            CarType = car.CarType,
                            LicensePlate = car.LicensePlate,
                            LicensePlateCountry = car.LicensePlateCountry
                        });
                    }

                    // SingleOrDefault gives null when no listed car has the current car's id and
                    // throws if two share it; Init has no catch, so such exceptions reach the
                    // caller after finally clears IsBusy.
                    CurrentCar = CarList.SingleOrDefault(c => c.CarId == carModel.CurrentCar.CarId);
                    HasCar = true;
                }
                else
                {
                    HasCar = false;
                    CurrentCar = null;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        async void OpenGateAction()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                var openGateResult = await _passService.OpenGateAsync(Settings.SessionTicket, PassData.PassId);
                // Navigation happens only when the call succeeded and returned at least one gate;
                // a success with an empty or null list ends with no page and no message.
                if (openGateResult.IsSuccessful && openGateResult.GateIdentifications != null
                    && openGateResult.GateIdentifications.Count > 0)
                {
                    // The gate view model is reset so a fresh instance receives this pass id, the
                    // selected car id (null when there is no car), the lot name and the gates
                    // before its page is pushed.
                    ViewModelLocator.ResetViewModel<PassOpenGateViewModel>();
                    var vm = SimpleIoc.Default.GetInstance<PassOpenGateViewModel>();
                    vm.PassId = PassData.PassId;
                    vm.SelectedCarId = CurrentCar?.CarId;
                    vm.LotName = PassData.ParkingLotName;

                    foreach (var gateId in openGateResult.GateIdentifications)
                    {
                        vm.GateIdentificationList.Add(gateId);
                    }

                    // IsBusy is cleared before the push so the command is enabled again while
                    // navigation is awaited; the assignment in finally then sets the same value,
                    // which Set ignores.
                    IsBusy = false;

                    await _navigationService.PushAsync("PassOpenGatePage");
                }
                else if (!openGateResult.IsSuccessful)
                {
                    // The server error code is mapped to a localized message shown under the
                    // open-gate-failed title.
                    await _dialogService.ShowMessage(ServerErrorMessages.GetLocalizedMessage(openGateResult.ErrorCode), TalsaliaResources.OpenGateFailedMessageText);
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

        async void NavigateToLotAction()
        {
            if (IsBusy)
                return;

            try
            {
                // Runs only when the lot address has a geolocation; the label has the form "{lot
                // name} ({address line})" and the coordinates are read with .Value on that basis.
                if (this.PassData.ParkingLotAddress.HasGeoLocation)
                {
                    IsBusy = true;

                    var addressString = string.Format("{0} ({1})", this.PassData.ParkingLotName, this.PassData.ParkingLotAddress.AddressLine);
                    await CrossExternalMaps.Current.NavigateTo(addressString, this.PassData.ParkingLotAddress.GeoLat.Value, this.PassData.ParkingLotAddress.GeoLng.Value, NavigationType.Default);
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
        /// Called from the IsPinned setter after the new value is stored; when IsBusy is already
        /// set the save is skipped, which is how Init avoids a save.
        /// </summary>
        async void SavePinnedState()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Sends the current IsPinned value; a failed result shows an error dialog and
                // IsPinned keeps the value the user set.
                var result = await _passService.SavePassPinned(Settings.SessionTicket, this.PassData.PassId, this.IsPinned);
                if (result.IsSuccessful)
                {
                }
                else
                {
                    await _dialogService.ShowError(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), TalsaliaResources.FailedToSavePassData, "OK", () =>
                    {
                    });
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
        /// A press while another action is running is ignored; otherwise the selection flags are
        /// set before the server call, so exactly one flag is true for the four known icons.
        /// </summary>
        async void ChangeIconAction(PassIcon selectedIcon)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                this.Icon1Selected = selectedIcon == PassIcon.Home;
                this.Icon2Selected = selectedIcon == PassIcon.Work;
                this.Icon3Selected = selectedIcon == PassIcon.Custom1;
                this.Icon4Selected = selectedIcon == PassIcon.Custom2;


                // The save sends the chosen PassIcon; a failed result shows the localized error
                // with an OK button whose callback does nothing.
                var result = await _passService.SavePassIcon(Settings.SessionTicket, this.PassData.PassId, selectedIcon);

                if (result.IsSuccessful)
                {
                }
                else
                {
                    await _dialogService.ShowError(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), TalsaliaResources.FailedToSavePassData, "OK", () =>
                    {
                    });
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

        void MailToCompanyCustomerServiceAction()
        {
            Analytics.TrackEvent("Company.MailToCustomerService");
            var link = string.Empty;
            try
            {
                // The mailto URI comes from the company's support email; a null Company or a URI
                // the constructor rejects throws inside the try and is tracked.
                link = string.Format("mailto:{0}", this.PassData.Company.SupportEmail);
                Device.OpenUri(new Uri(link));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void CallCompanyCustomerServiceAction()
        {
            Analytics.TrackEvent("Company.CallCustomerService");
            try
            {
                // A null Company throws here and is tracked; handling of the number itself is left
                // to the IDialer implementation.
                _dialerService.Dial(this.PassData.Company.SupportPhone);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
