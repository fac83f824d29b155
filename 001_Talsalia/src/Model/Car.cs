using GalaSoft.MvvmLight;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// A vehicle of the user. Cars added on the phone and not yet saved carry negative ids.
    /// </summary>
    public class Car : ObservableObject
    {
        /// <summary>
        /// Plates shorter than this are refused; the shortest plates issued are two characters.
        /// </summary>
        public const int MinLicensePlateLength = 2;

        private long _carId;
        private CarType _carType;
        private string _licensePlate;
        private string _licensePlateCountry;
        private string _licensePlateValidationMessage;
        private string _remark;

        public long CarId
        {
            get { return _carId; }
            set { Set(() => CarId, ref _carId, value); }
        }

        public CarType CarType
        {
            get { return _carType; }
            set { Set(() => CarType, ref _carType, value); }
        }

        public string LicensePlate
        {
            get { return _licensePlate; }
            set
            {
                if (Set(() => LicensePlate, ref _licensePlate, value))
                {
                    RaisePropertyChanged(() => DisplayName);
                }
            }
        }

        /// <summary>
        /// The international plate code of the country of registration, e.g. "H".
        /// </summary>
        public string LicensePlateCountry
        {
            get { return _licensePlateCountry; }
            set
            {
                if (Set(() => LicensePlateCountry, ref _licensePlateCountry, value))
                {
                    RaisePropertyChanged(() => DisplayName);
                }
            }
        }

        public string LicensePlateValidationMessage
        {
            get { return _licensePlateValidationMessage; }
            set { Set(() => LicensePlateValidationMessage, ref _licensePlateValidationMessage, value); }
        }

        public string Remark
        {
            get { return _remark; }
            set { Set(() => Remark, ref _remark, value); }
        }

        /// <summary>
        /// The plate followed by its country code, e.g. "ABC123 (H)".
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(LicensePlateCountry)
            ? LicensePlate
            : string.Format("{0} ({1})", LicensePlate, LicensePlateCountry);

        public Car()
        {
        }

        public Car(CarDto dto) : this()
        {
            CarId = dto.CarId;
            CarType = dto.CarType;
            LicensePlate = dto.LicensePlate;
            LicensePlateCountry = dto.LicensePlateCountry;
            Remark = dto.Remark;
        }

        public Car(Car other) : this()
        {
            CarId = other.CarId;
            CarType = other.CarType;
            LicensePlate = other.LicensePlate;
            LicensePlateCountry = other.LicensePlateCountry;
            Remark = other.Remark;
        }

        /// <summary>
        /// The plate is required, may hold letters and digits only (no spaces or dashes) and must
        /// be at least MinLicensePlateLength long. The message of the first rule broken is shown
        /// under the plate; a valid plate clears it.
        /// </summary>
        public bool ValidateCar()
        {
            if (string.IsNullOrWhiteSpace(LicensePlate))
            {
                LicensePlateValidationMessage = TalsaliaResources.ValidationMessageRequired;
            }
            else if (LicensePlate.RemoveInvalidChars() != LicensePlate)
            {
                LicensePlateValidationMessage = TalsaliaResources.LicensePlateValidationMessage;
            }
            else if (LicensePlate.Length < MinLicensePlateLength)
            {
                LicensePlateValidationMessage = TalsaliaResources.LicensePlateTooShortValidationMessage;
            }
            else
            {
                LicensePlateValidationMessage = null;
            }

            return LicensePlateValidationMessage == null;
        }

        public CarDto ToDto()
        {
            return new CarDto
            {
                CarId = CarId,
                CarType = CarType,
                LicensePlate = LicensePlate,
                LicensePlateCountry = LicensePlateCountry,
                Remark = Remark
            };
        }
    }
}
