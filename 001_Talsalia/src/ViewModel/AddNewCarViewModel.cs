/*
 * Runs a page where the user enters a new car. It builds a Car with country "H" and offers every
 * CarType enum value as a picker item. On save, it checks the car against the list given to Init.
 * The country picker is opened through the navigation service, and its choice comes back through a
 * MessagingCenter subscription. A valid car is reported by popping the page and then sending a
 * CarRegistrationMessage. While either action runs, IsBusy makes both actions return early, and
 * Cleanup removes the subscription.
 */
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Talsalia.Resource;
using Microsoft.AppCenter.Crashes;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;
using GalaSoft.MvvmLight.Ioc;

namespace Talsalia.ViewModel
{
    public class AddNewCarViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        bool _isBusy;

        Car _newCarModel;
        ObservableCollection<CarTypePickerItem> _carTypes;
        CarTypePickerItem _selectedCarType;
        string _errorMessage;
        IList<Car> _existingCars;

        public ICommand SaveCommand { get; private set; }
        public ICommand SelectCountryCommand { get; private set; }

        public AddNewCarViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            NewCarModel = new Car { LicensePlateCountry = "H", CarType = CarType.CAR };
            CarTypes = new ObservableCollection<CarTypePickerItem>();
            foreach (CarType carType in Enum.GetValues(typeof(CarType)))
            {
                CarTypes.Add(new CarTypePickerItem
                {
                    CarType = carType,
                    CarTypeDisplayName = carType.ToDisplayName()
                });
            }
            // This goes through the SelectedCarType setter, so NewCarModel.CarType takes the first
            // enum value and replaces the CAR default set above.
            SelectedCarType = CarTypes.FirstOrDefault();

            SaveCommand = new RelayCommand(SaveAction);
            SelectCountryCommand = new RelayCommand(SelectCountryAction);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only when the value actually changed, so the command is
                // refreshed only on real transitions.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    SaveCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public Car NewCarModel
        {
            get => _newCarModel;
            set => Set(() => NewCarModel, ref _newCarModel, value);
        }

        public ObservableCollection<CarTypePickerItem> CarTypes
        {
            get => _carTypes;
            set => Set(() => CarTypes, ref _carTypes, value);
        }

        public CarTypePickerItem SelectedCarType
        {
            get => _selectedCarType;
            set
            {
                // Unlike the other properties, this setter raises no change notification. It only
                // stores the item and copies its CarType onto NewCarModel.
                if (_selectedCarType != value)
                {
                    _selectedCarType = value;
                    NewCarModel.CarType = value.CarType;
                }
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => Set(() => ErrorMessage, ref _errorMessage, value);
        }

        /// <summary>
        /// Call this before SaveCommand runs, because ValidateNewCar reads the list directly.
        /// </summary>
        public void Init(IList<Car> existingCars)
        {
            _existingCars = existingCars;
        }

        async void SelectCountryAction()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                // The picker view model is reset and then given the current country, so each visit
                // starts from the car's present choice.
                ViewModelLocator.ResetViewModel<LicensePlateCountryPickerViewModel>();
                LicensePlateCountryPickerViewModel vm = SimpleIoc.Default.GetInstance<LicensePlateCountryPickerViewModel>();
                vm.Init(NewCarModel.LicensePlateCountry);
                await _navigationService.PushAsync("LicensePlateCountryPickerPage");

                // Removing any earlier subscription first means that opening the picker again does
                // not run the handler twice for one selection.
                MessagingCenter.Unsubscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected");
                MessagingCenter.Subscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected", (m) =>
                {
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
                // IsBusy is cleared once the picker page has been pushed, not when a country is
                // chosen; the choice arrives later through the subscription.
                IsBusy = false;
            }
        }

        async void SaveAction()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                if (ValidateNewCar())
                {
                    // The page is popped before the message is sent, so listeners receive the new
                    // car after navigation has returned to them.
                    await _navigationService.PopAsync();

                    MessagingCenter.Send(new CarRegistrationMessage
                    {
                        LicensePlate = NewCarModel.LicensePlate,
                        CarType = NewCarModel.CarType,
                        LicensePlateCountryCode = NewCarModel.LicensePlateCountry
                    }, "CarRegistrationComplete");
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

        bool ValidateNewCar()
        {
            bool carInfoValid = NewCarModel.ValidateCar();

            // If the model's own checks pass, plate and country are compared to the existing cars
            // ignoring case, so "abc123" with "h" matches "ABC123" with "H". If two existing cars
            // match, SingleOrDefault throws, and SaveAction reports that as the unknown error.
            if (carInfoValid)
            {
                // was car already added
                Car existingCar = _existingCars.SingleOrDefault(c => c.LicensePlate.ToUpperInvariant() == NewCarModel.LicensePlate.ToUpperInvariant()
                                                                 && c.LicensePlateCountry.ToUpperInvariant() == NewCarModel.LicensePlateCountry.ToUpperInvariant());
                if (existingCar != null)
                {
                    ErrorMessage = TalsaliaResources.CarAlreadyExistsValidationMessage;
                    carInfoValid = false;
                }
            } 

            return carInfoValid;
        }

        public override void Cleanup()
        {
            // This drops the country subscription so the messaging center no longer calls into
            // this view model after cleanup.
            MessagingCenter.Unsubscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected");
            base.Cleanup();
        }
    }
}
