/*
 * Holds one car for editing (type and plate country are set here) and hands the result back
 * through a message rather than a return value. Init must run first: it binds the car, preselects
 * the matching type picker entry and records the cars used for the duplicate check. Choosing a
 * country pushes a picker page and subscribes to its selection message, which writes straight into
 * the car being edited. Saving runs the car's own validation plus a case-insensitive duplicate
 * check, pops the page and broadcasts a CarEditComplete message carrying the edited values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Service.Interface;
using Microsoft.AppCenter.Crashes;
using Talsalia.Helpers;
using System.Windows.Input;

namespace Talsalia.ViewModel
{
    public class EditCarViewModel : ViewModelBase
    {
        #region Fields

        private readonly INavigationService _navigationService;

        private bool _isBusy;
        private Car _carToEdit;
        private ObservableCollection<CarTypePickerItem> _carTypes;
        private CarTypePickerItem _selectedCarType;
        private string _errorMessage;
        /// <summary>
        /// Cars compared against on save; Init replaces this list, using a one-element list of the
        /// edited car when none is given.
        /// </summary>
        private IList<Car> _existingCars;

        #endregion

        #region Commands

        public ICommand SaveCommand { get; private set; }

        public ICommand SelectCountryCommand { get; private set; }

        #endregion Commands

        #region Constructor

        public EditCarViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            CarTypes = new ObservableCollection<CarTypePickerItem>();
            // One picker item per value of the service-layer CarType enum; Enum.GetValues returns
            // them sorted by underlying value.
            foreach (var carType in Enum.GetValues(typeof(Service.Dto.CarType)).Cast<Service.Dto.CarType>())
            {
                CarTypes.Add(new CarTypePickerItem()
                {
                    CarType = carType,
                    CarTypeDisplayName = carType.ToDisplayName()
                });
            }

            _existingCars = new List<Car>();

            #region Init Commands

            SaveCommand = new RelayCommand(SaveAction, false);
            SelectCountryCommand = new RelayCommand(SelectCountryAction, false);


            #endregion
        }

        #endregion

        #region Properties

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // Set returns true only when the value actually changed, so the save command's
                // can-execute state is refreshed only on a real busy toggle.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    SaveCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public Car CarToEdit
        {
            get { return _carToEdit; }
            set
            {
                Set(() => CarToEdit, ref _carToEdit, value);
            }
        }

        public ObservableCollection<CarTypePickerItem> CarTypes
        {
            get { return _carTypes; }
            set
            {
                Set(() => CarTypes, ref _carTypes, value);
            }
        }

        public CarTypePickerItem SelectedCarType
        {
            get { return _selectedCarType; }
            set
            {
                // Writes the backing field directly rather than through Set, and copies the chosen
                // enum value onto CarToEdit, so CarToEdit must already be assigned.
                if (_selectedCarType != value)
                {
                    _selectedCarType = value;
                    CarToEdit.CarType = value.CarType;
                }
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                Set(() => ErrorMessage, ref _errorMessage, value);
            }
        }

        #endregion

        #region Methods

        public void Init(Car car, IList<Car> existingCars = null)
        {
            if (car == null)
            {
                throw new ArgumentNullException("car", "Car should not be null!");
            }

            CarToEdit = car;
            // Goes through the SelectedCarType setter, so the matching entry is selected and the
            // same type is written back to the car.
            SelectedCarType = CarTypes.FirstOrDefault(c => c.CarType == CarToEdit.CarType);
            if (existingCars != null)
            {
                _existingCars = existingCars;
            }
            else
            {
                // With only the edited car in the list, the CarId filter in ValidateCar excludes
                // it, so no duplicate can ever be reported.
                _existingCars = new List<Car>() { car };
            }
        }

        #endregion

        #region Command Actions

        private async void SelectCountryAction()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ViewModelLocator.ResetViewModel<LicensePlateCountryPickerViewModel>();
                LicensePlateCountryPickerViewModel vm = SimpleIoc.Default.GetInstance<LicensePlateCountryPickerViewModel>();
                vm.Init(CarToEdit.LicensePlateCountry);
                await _navigationService.PushAsync("LicensePlateCountryPickerPage");
                // Removing any earlier subscription first keeps repeated country selections from
                // stacking handlers that would all fire on the next message.
                MessagingCenter.Unsubscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected");
                MessagingCenter.Subscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected", m =>
                {
                    // The handler writes to whichever car CarToEdit holds when the message
                    // arrives; the subscription stays active until the next country selection or
                    // Cleanup.
                    CarToEdit.LicensePlateCountry = m.CountryCode;
                });

            }
            catch (Exception ex)
            {
                // A failure while resetting or initializing the picker or navigating shows the
                // generic server error text and is reported to App Center.
                ErrorMessage = Resource.ServerErrorMessages.UnknownServerErrorMessage;
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void SaveAction()
        {
            if (IsBusy)
            {
                return;
            }
            try
            {
                IsBusy = true;
                if (ValidateCar())
                {
                    // The page is popped and awaited before the message is sent, so receivers get
                    // the edited values after navigating back.
                    await _navigationService.PopAsync();
                    // Carries the car's id, plate, type and plate country as separate values
                    // rather than the Car object, under the "CarEditComplete" key that receivers
                    // must subscribe with.
                    MessagingCenter.Send(new CarEditMessage()
                    {
                        CarId = CarToEdit.CarId,
                        LicensePlate = CarToEdit.LicensePlate,
                        CarType = CarToEdit.CarType,
                        LicensePlateCountryCode = CarToEdit.LicensePlateCountry
                    }, "CarEditComplete");
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = Resource.ServerErrorMessages.UnknownServerErrorMessage;
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool ValidateCar()
        {
            bool result = CarToEdit.ValidateCar();
            if (result)
            {
                // Another car conflicts when its CarId differs and both plate and plate country
                // match ignoring case, e.g. "abc-123"/"hu" against "ABC-123"/"HU". SingleOrDefault
                // throws when two or more cars conflict, and SaveAction's catch turns that into
                // the generic error message.
                Car existing = _existingCars.SingleOrDefault(c => c.CarId != CarToEdit.CarId && c.LicensePlate.ToUpperInvariant() == CarToEdit.LicensePlate.ToUpperInvariant() && c.LicensePlateCountry.ToUpperInvariant() == CarToEdit.LicensePlateCountry.ToUpperInvariant());
                if (existing != null)
                {
                    this.ErrorMessage = Resource.TalsaliaResources.CarAlreadyExistsValidationMessage;
                    result = false;
                }
            }

            return result;
        }

        public override void Cleanup()
        {
            // Drops the country-selection subscription so a discarded instance no longer reacts to
            // picker messages.
            MessagingCenter.Unsubscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected");
            base.Cleanup();
        }

        #endregion
    }
}
