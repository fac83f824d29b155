/*
 * Lets the user enter a new vehicle and save it to their profile. The constructor prepares a Car
 * with default country, type and instant-parking values and fills the type picker. A caller then
 * passes the existing cars through Init, and the duplicate check during validation depends on that
 * list. Choosing a country pushes a picker page and listens for its selection message. Saving
 * sends the vehicle with the session ticket, broadcasts a registration message and pops the page
 * on success, and both actions share IsBusy so a second tap while one runs returns early.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using MvvmHelpers.Commands;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Talsalia.ViewModel.Profile
{
    public class AddNewVehicleViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IVehicleService _vehicleService;

        private bool _isBusy;
        private Car _newCarModel;
        private ObservableCollection<CarTypePickerItem> _carTypes;
        private CarTypePickerItem _selectedCarType;
        private string _errorMessage;
        private IList<Car> _existingCars;
        private bool _isChargeableSwitchVisible;

        public ICommand SaveCommand { get; }
        public ICommand SelectCountryCommand { get; }

        public AddNewVehicleViewModel(INavigationService navigationService, IVehicleService vehicleService)
        {
            _navigationService = navigationService;
            _vehicleService = vehicleService;

            // Instant parking starts enabled; Init turns it off when the user already has cars, so
            // it stays on only for a first vehicle.
            NewCarModel = new Car
            {
                LicensePlateCountry = "H",
                CarType = CarType.CAR,
                IsInstantParkingEnabled = true
            };

            CarTypes = new ObservableCollection<CarTypePickerItem>();
            // Enum values are added in declaration order and the loop stops at BIKE, so BIKE and
            // every value declared after it are left out of the picker.
            foreach (CarType c in Enum.GetValues(typeof(CarType)))
            {
                if (c == CarType.BIKE)
                    break;

                CarTypes.Add(new CarTypePickerItem
                {
                    CarType = c,
                    CarTypeDisplayName = c.ToDisplayName()
                });
            }
            // The first listed type is preselected, and its setter also copies that type into
            // NewCarModel.
            SelectedCarType = CarTypes.FirstOrDefault();

            SaveCommand = new AsyncCommand(SaveAction);
            SelectCountryCommand = new AsyncCommand(SelectCountryAction);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    SaveCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public Car NewCarModel
        {
            get => _newCarModel;
            private set
            {
                Set(() => NewCarModel, ref _newCarModel, value);
            }
        }

        public ObservableCollection<CarTypePickerItem> CarTypes
        {
            get => _carTypes;
            set
            {
                Set(() => CarTypes, ref _carTypes, value);
            }
        }

        public CarTypePickerItem SelectedCarType
        {
            get => _selectedCarType;
            set
            {
                // Re-selecting the same item returns early; otherwise the chosen type is written
                // straight into the car being built.
                if (_selectedCarType == value)
                    return;

                _selectedCarType = value;
                NewCarModel.CarType = value.CarType;
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                Set(() => ErrorMessage, ref _errorMessage, value);
            }
        }

        public bool IsChargeableSwitchVisible
        {
            get => _isChargeableSwitchVisible;
            private set
            {
                Set(() => IsChargeableSwitchVisible, ref _isChargeableSwitchVisible, value);
            }
        }

        /// <summary>
        /// Init must run before saving, because ValidateNewCar searches the list stored here for a
        /// duplicate plate.
        /// </summary>
        public void Init(IList<Car> existingCars, bool chargeableSwitchVisible)
        {
            _existingCars = existingCars;
            if (_existingCars.Count != 0)
            {
                NewCarModel.IsInstantParkingEnabled = false;
            }

            // Init writes the backing field directly, so no PropertyChanged is raised for
            // IsChargeableSwitchVisible from here.
            _isChargeableSwitchVisible = chargeableSwitchVisible;
        }

        private async Task SelectCountryAction()
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // The picker view model is reset so it starts fresh, then seeded with the car's
                // current country code.
                ViewModelLocator.ResetViewModel<LicensePlateCountryPickerViewModel>();
                var vm = SimpleIoc.Default.GetInstance<LicensePlateCountryPickerViewModel>();
                vm.Init(NewCarModel.LicensePlateCountry);
                await _navigationService.PushAsync("LicensePlateCountryPickerPage");
                // Unsubscribing before subscribing keeps a single handler even when the picker is
                // opened several times. The handler is registered once the push completes and
                // stays registered until Cleanup.
                MessagingCenter.Unsubscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected");
                MessagingCenter.Subscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected", m =>
                {
                    // Each selection received from the picker overwrites the country of the car
                    // being built.
                    NewCarModel.LicensePlateCountry = m.CountryCode;
                });
            }
            catch (Exception ex)
            {
                ErrorMessage = Talsalia.Resource.ServerErrorMessages.UnknownServerErrorMessage;
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task SaveAction()
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // When validation fails the request is not sent; ValidateNewCar may already have
                // set ErrorMessage for a duplicate.
                if (ValidateNewCar())
                {
                    ProfileAddVehicleRequestDto request = new ProfileAddVehicleRequestDto
                    {
                        Ticket = Settings.SessionTicket,
                        Vehicle = NewCarModel.ToDto()
                    };

                    var response = await _vehicleService.AddVehicle(request);
                    if (response.IsSuccessful)
                    {
                        // The registration message is broadcast under "CarRegistrationComplete"
                        // before this page is popped.
                        MessagingCenter.Send(new CarRegistrationMessage(), "CarRegistrationComplete");
                        await _navigationService.PopAsync();
                    }
                    else
                    {
                        // On failure the page stays open and shows the localized text for the
                        // server's error code.
                        ErrorMessage = Talsalia.Helpers.ServerErrorMessages.GetLocalizedMessage(response.ErrorCode);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = Talsalia.Resource.ServerErrorMessages.UnknownServerErrorMessage;
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The car's own validation runs first, and only a valid car is checked for duplicates. A
        /// match needs both the plate and the plate country to be equal, ignoring case. For
        /// example, "abc123" with the same country as an existing "ABC123" is rejected with the
        /// already-exists message.
        /// </summary>
        private bool ValidateNewCar()
        {
            var isValid = NewCarModel.ValidateCar();
            if (isValid)
            {
                var existingCar = _existingCars.SingleOrDefault(c => String.Equals(c.LicensePlate, NewCarModel.LicensePlate, StringComparison.InvariantCultureIgnoreCase)
                                                                     && String.Equals(c.LicensePlateCountry, NewCarModel.LicensePlateCountry, StringComparison.InvariantCultureIgnoreCase));
                if (existingCar != null)
                {
                    ErrorMessage = TalsaliaResources.CarAlreadyExistsValidationMessage;
                    isValid = false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Removing the country subscription stops a discarded view model from receiving picker
        /// selections.
        /// </summary>
        public override void Cleanup()
        {
            MessagingCenter.Unsubscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected");

            base.Cleanup();
        }
    }
}
