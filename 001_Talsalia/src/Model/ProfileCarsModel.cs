/*
 * Keeps the user's cars in an observable list, along with which car is current and the instant
 * parking switch. It is loaded from a ProfileCarsDto and turned back into a save request. HasCar
 * is derived from the list, so the list's setter moves its CollectionChanged handler to each new
 * list. Every add or remove then raises a HasCar change.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// The user's vehicles, the one parked with by default and the instant parking switch.
    /// </summary>
    public class ProfileCarsModel : ObservableObject
    {
        private ObservableCollection<Car> _carList;
        private Car _currentCar;
        private bool _isInstantParkingEnabled;

        public ObservableCollection<Car> CarList
        {
            get { return _carList; }
            // Unhooking the old list first means a list that has been replaced no longer raises
            // HasCar notices for this model.
            private set
            {
                if (_carList != null)
                {
                    _carList.CollectionChanged -= CarList_CollectionChanged;
                }

                Set(() => CarList, ref _carList, value);

                if (_carList != null)
                {
                    _carList.CollectionChanged += CarList_CollectionChanged;
                }
            }
        }

        public Car CurrentCar
        {
            get { return _currentCar; }
            set { Set(() => CurrentCar, ref _currentCar, value); }
        }

        public bool IsInstantParkingEnabled
        {
            get { return _isInstantParkingEnabled; }
            set { Set(() => IsInstantParkingEnabled, ref _isInstantParkingEnabled, value); }
        }

        /// <summary>
        /// The list is never null after construction, so this is safe to read at any time.
        /// </summary>
        public bool HasCar => CarList.Count > 0;

        public ProfileCarsModel()
        {
            CarList = new ObservableCollection<Car>();
        }

        /// <summary>
        /// The car the profile names as current is selected; when it names none that is listed,
        /// the first car is.
        /// </summary>
        public ProfileCarsModel(ProfileCarsDto cars) : this()
        {
            IsInstantParkingEnabled = cars.IsInstantParkingEnabled;

            if (cars.Cars != null)
            {
                foreach (var car in cars.Cars)
                {
                    CarList.Add(new Car(car));
                }
            }

            // Example: with cars 7 and 9 and CurrentCarId 9, car 9 is chosen. With CurrentCarId 5
            // or null, car 7 is chosen. With no cars, CurrentCar stays null.
            CurrentCar = CarList.FirstOrDefault(c => c.CarId == cars.CurrentCarId) ?? CarList.FirstOrDefault();
        }

        /// <summary>
        /// Cars are added straight to the request's Cars list, which must exist once the request is
        /// created. No cars gives an empty list, and no current car gives a null CurrentCarId.
        /// </summary>
        public ProfileCarsSaveRequestDto ToDto()
        {
            var dto = new ProfileCarsSaveRequestDto
            {
                CurrentCarId = CurrentCar?.CarId,
                IsInstantParkingEnabled = IsInstantParkingEnabled
            };

            foreach (var car in CarList)
            {
                dto.Cars.Add(car.ToDto());
            }

            return dto;
        }

        private void CarList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => HasCar);
        }
    }
}
