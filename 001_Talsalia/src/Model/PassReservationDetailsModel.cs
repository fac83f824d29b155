/*
 * Copies a parking made with a pass from its DTO into properties for the view, together with the
 * pass's validity and usage limits. The DTO constructor first runs the empty one, which sets an
 * empty address, and then LoadFormDto overwrites every property. Only RatingByDriver raises a
 * change notice when set.
 */
using System;
using GalaSoft.MvvmLight;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// A parking made with a pass, as shown while it runs and after it ends, copied from a
    /// PassReservationDetailsDto.
    /// </summary>
    public class PassReservationDetailsModel : ObservableObject
    {
        private int? _ratingByDriver;

        public long ReservationId { get; set; }
        public long PassId { get; set; }
        public long ParkingLotId { get; set; }
        public string ParkingLotName { get; set; }
        public Address ParkingLotAddress { get; set; }
        public string ParkingLotDefaultImageUrl { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public DateTime? AvailableUntil { get; set; }
        public string LicensePlate { get; set; }
        public string LicensePlateCountryCode { get; set; }
        public bool IsRatingEnabled { get; set; }
        public bool WalkOutEnabled { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public bool IsUnlimitedEntrance { get; set; }
        /// <summary>
        /// The restriction and its from and to hours are copied as they come and stay null when the
        /// server sends none.
        /// </summary>
        public PassUsageRestriction? PassUsageRestriction { get; set; }
        public int? UsageRestrictionFromHour { get; set; }
        public int? UsageRestrictionToHour { get; set; }
        public CompanyModel Company { get; set; }

        /// <summary>
        /// Set raises the notice only when the rating actually changes.
        /// </summary>
        public int? RatingByDriver
        {
            get { return _ratingByDriver; }
            set { Set(() => RatingByDriver, ref _ratingByDriver, value); }
        }

        public PassReservationDetailsModel()
        {
            ParkingLotAddress = new Address();
        }

        public PassReservationDetailsModel(PassReservationDetailsDto dto) : this()
        {
            LoadFormDto(dto);
        }

        /// <summary>
        /// Can be called again on the same instance to refresh it; each property takes the DTO's
        /// value and nothing is merged.
        /// </summary>
        public void LoadFormDto(PassReservationDetailsDto dto)
        {
            ReservationId = dto.ReservationId;
            PassId = dto.PassId;
            ParkingLotId = dto.ParkingLotId;
            ParkingLotName = dto.ParkingLotName;
            // A missing address becomes an empty Address, so the address is never null after
            // loading.
            ParkingLotAddress = dto.ParkingLotAddress != null ? new Address(dto.ParkingLotAddress) : new Address();
            ParkingLotDefaultImageUrl = dto.ParkingLotDefaultImageUrl;
            Start = dto.Start;
            End = dto.End;
            AvailableUntil = dto.AvailableUntil;
            LicensePlate = dto.LicensePlate;
            LicensePlateCountryCode = dto.LicensePlateCountryCode;
            IsRatingEnabled = dto.IsRatingEnabled;
            // Going through the setter means a view bound to the rating updates when a refresh
            // brings a different value.
            RatingByDriver = dto.RatingByDriver;
            WalkOutEnabled = dto.WalkOutEnabled;
            ValidFrom = dto.ValidFrom;
            ValidTo = dto.ValidTo;
            IsUnlimitedEntrance = dto.IsUnlimitedEntrance;
            PassUsageRestriction = dto.PassUsageRestriction;
            UsageRestrictionFromHour = dto.UsageRestrictionFromHour;
            UsageRestrictionToHour = dto.UsageRestrictionToHour;
            // A pass bought by the user has no company.
            Company = dto.Company != null ? new CompanyModel(dto.Company) : null;
        }
    }
}
