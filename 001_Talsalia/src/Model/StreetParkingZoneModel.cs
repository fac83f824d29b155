/*
 * Observable view model of a street parking zone, filled from a StreetParkingZoneProfileDto by
 * copying each field through its property setter. Every setter goes through MvvmLight's Set, which
 * raises PropertyChanged only when the value actually changes. The three maximum-limit setters
 * then also raise notifications for their derived Has flag and display text. The Has flags count
 * null and non-positive values alike as absent, and the three text properties return null when
 * their value is null.
 */
using System;
using GalaSoft.MvvmLight;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    public class StreetParkingZoneModel : ObservableObject
    {
        private string _zoneCode;
        private string _zoneName;
        private DateTime? _operationStart;
        private DateTime? _operationEnd;
        private double? _tarif;
        private float? _serviceFee;
        private double? _minimumCost;
        private int? _minimumLength;
        private double? _maxBillingCost;
        private int? _maxBillingLength;
        private int? _maxParkingLength;

        public string ZoneCode
        {
            get { return _zoneCode; }
            set { Set(() => ZoneCode, ref _zoneCode, value); }
        }

        public string ZoneName
        {
            get { return _zoneName; }
            set { Set(() => ZoneName, ref _zoneName, value); }
        }

        public DateTime? OperationStart
        {
            get { return _operationStart; }
            set { Set(() => OperationStart, ref _operationStart, value); }
        }

        public DateTime? OperationEnd
        {
            get { return _operationEnd; }
            set { Set(() => OperationEnd, ref _operationEnd, value); }
        }

        public double? Tarif
        {
            get { return _tarif; }
            set { Set(() => Tarif, ref _tarif, value); }
        }

        public float? ServiceFee
        {
            get { return _serviceFee; }
            set { Set(() => ServiceFee, ref _serviceFee, value); }
        }

        public double? MinimumCost
        {
            get { return _minimumCost; }
            set { Set(() => MinimumCost, ref _minimumCost, value); }
        }

        /// <summary>
        /// This is a lifted comparison: a null MinimumCost compares false, so null, 0 and negatives
        /// all give false; 1.5, for example, gives true.
        /// </summary>
        public bool HasMinimumCost => _minimumCost > 0;

        public int? MinimumLength
        {
            get { return _minimumLength; }
            set { Set(() => MinimumLength, ref _minimumLength, value); }
        }

        /// <summary>
        /// Same rule as HasMinimumCost: null or a value of 0 or below yields false.
        /// </summary>
        public bool HasMinimumLength => _minimumLength > 0;

        public double? MaxBillingCost
        {
            get { return _maxBillingCost; }
            set
            {
                // Set returns true only on an actual change, so the dependent flag and text are
                // re-announced only then; assigning the same value twice raises nothing.
                if (Set(() => MaxBillingCost, ref _maxBillingCost, value))
                {
                    RaisePropertyChanged(() => HasMaxBillingCost);
                    RaisePropertyChanged(() => MaxBillingCostText);
                }
            }
        }

        /// <summary>
        /// Inserts the cost into the localized warning format string from TalsaliaResources; with
        /// no value, no formatting happens and null is returned.
        /// </summary>
        public string MaxBillingCostText => MaxBillingCost.HasValue
            ? string.Format(TalsaliaResources.StreetParkingMaxBillingCostWarningText, MaxBillingCost)
            : null;

        public bool HasMaxBillingCost => _maxBillingCost > 0;

        public int? MaxBillingLength
        {
            get { return _maxBillingLength; }
            set
            {
                if (Set(() => MaxBillingLength, ref _maxBillingLength, value))
                {
                    RaisePropertyChanged(() => HasMaxBillingLength);
                    RaisePropertyChanged(() => MaxBillingLengthText);
                }
            }
        }

        /// <summary>
        /// Same pattern for the billing length limit, formatted with its own resource string.
        /// </summary>
        public string MaxBillingLengthText => MaxBillingLength.HasValue
            ? string.Format(TalsaliaResources.StreetParkingMaxBillingLengthWarningText, MaxBillingLength)
            : null;

        public bool HasMaxBillingLength => _maxBillingLength > 0;

        public int? MaxParkingLength
        {
            get { return _maxParkingLength; }
            set
            {
                if (Set(() => MaxParkingLength, ref _maxParkingLength, value))
                {
                    RaisePropertyChanged(() => HasMaxParkingLength);
                    RaisePropertyChanged(() => MaxParkingLengthText);
                }
            }
        }

        /// <summary>
        /// Treats the value as minutes: 90 becomes a TimeSpan of 1 hour 30 minutes, which is handed
        /// to DateDiffFormatter.FormatTimeSpan with false as its second argument.
        /// </summary>
        public string MaxParkingLengthText => MaxParkingLength.HasValue
            ? DateDiffFormatter.FormatTimeSpan(TimeSpan.FromMinutes((double)MaxParkingLength.Value), false)
            : null;

        public bool HasMaxParkingLength => _maxParkingLength > 0;

        public StreetParkingZoneModel()
        {
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one loads every field at once from the DTO.
        /// </summary>
        public StreetParkingZoneModel(StreetParkingZoneProfileDto dto)
        {
            LoadFormDto(dto);
        }

        private void LoadFormDto (StreetParkingZoneProfileDto dto)
        {
            // A null DTO throws before any setter runs, so no partly filled model results.
            if (dto == null)
            {
                throw new ArgumentNullException ("streetParkingZone");
            }

            // A plain copy with no conversion; the DTO's Name maps onto ZoneName, and the setters
            // raise change notifications as each field is set.
            ZoneCode = dto.ZoneCode;
            ZoneName = dto.Name;
            OperationStart = dto.OperationStart;
            OperationEnd = dto.OperationEnd;
            Tarif = dto.Tarif;
            ServiceFee = dto.ServiceFee;
            MinimumCost = dto.MinimumCost;
            MinimumLength = dto.MinimumLength;
            MaxBillingCost = dto.MaxBillingCost;
            MaxBillingLength = dto.MaxBillingLength;
            MaxParkingLength = dto.MaxParkingLength;
        }
    }
}
