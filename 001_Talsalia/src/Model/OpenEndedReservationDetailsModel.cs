/*
 * Copies a running or finished open-ended parking from its DTO into properties for the view, and
 * derives display flags and texts from them. Either constructor leaves the address and the price
 * list non-null. The empty constructor creates them, and the DTO constructor then calls
 * LoadFormDto, which replaces them with copies or fresh empty values. Only RatingByDriver raises a
 * change notice when set; the other properties are plain and raise none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Talsalia.Helpers;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// An open-ended (or bike) parking as shown while it runs and after it ends, copied from an
    /// OpenEndedReservationDetailsDto.
    /// </summary>
    public class OpenEndedReservationDetailsModel : ObservableObject
    {
        private int? _ratingByDriver;

        public long ReservationId { get; set; }
        public long ParkingLotId { get; set; }
        public string ParkingLotName { get; set; }
        public Address ParkingLotAddress { get; set; }
        public string ParkingLotDefaultImageUrl { get; set; }
        public string PositionIdentification { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public DateTime? CancellationDate { get; set; }
        public DateTime? AvailableUntil { get; set; }
        public string LicensePlate { get; set; }
        public string LicensePlateCountryCode { get; set; }
        public CarType CarType { get; set; }
        public float? RealPrice { get; set; }
        public float ServiceFee { get; set; }
        public bool IsRatingEnabled { get; set; }
        public List<OpenEndedPricingRowModel> Pricing { get; set; }
        public PricingType PricingType { get; set; }
        public int FreeMins { get; set; }
        public bool WalkOutEnabled { get; set; }
        public PaymentMode PaymentMode { get; set; }
        public CompanyModel Company { get; set; }

        /// <summary>
        /// Set raises the notice only when the value differs, so reloading the same rating notifies
        /// nothing.
        /// </summary>
        public int? RatingByDriver
        {
            get { return _ratingByDriver; }
            set { Set(() => RatingByDriver, ref _ratingByDriver, value); }
        }

        /// <summary>
        /// The parking counts as over as soon as either an end time or a cancellation time is
        /// present.
        /// </summary>
        public bool IsFinishedOrCancelled => End.HasValue || CancellationDate.HasValue;

        public bool HasRealPrice => RealPrice.HasValue;

        public bool IsCostBearedByCompany => PaymentMode == PaymentMode.COMPANY;

        /// <summary>
        /// Null when the parking has no company, because Company is then null.
        /// </summary>
        public string CompanyName => Company?.CustomerCompanyName;

        public string PricingTypeText => PricingType.ToDisplayName();

        /// <summary>
        /// Zero or a negative count both read as no free minutes.
        /// </summary>
        public bool HasFreeMins => FreeMins > 0;

        public OpenEndedReservationDetailsModel()
        {
            ParkingLotAddress = new Address();
            Pricing = new List<OpenEndedPricingRowModel>();
        }

        public OpenEndedReservationDetailsModel(OpenEndedReservationDetailsDto dto) : this()
        {
            LoadFormDto(dto);
        }

        /// <summary>
        /// Can be called again on an existing model to refresh it. Every property is overwritten
        /// with the DTO's value and nothing is merged.
        /// </summary>
        public void LoadFormDto(OpenEndedReservationDetailsDto dto)
        {
            ReservationId = dto.ReservationId;
            ParkingLotId = dto.ParkingLotId;
            ParkingLotName = dto.ParkingLotName;
            // A missing address becomes an empty Address, so bindings to its parts never meet a
            // null.
            ParkingLotAddress = dto.ParkingLotAddress != null ? new Address(dto.ParkingLotAddress) : new Address();
            ParkingLotDefaultImageUrl = dto.ParkingLotDefaultImageUrl;
            PositionIdentification = dto.PositionIdentification;
            Start = dto.Start;
            End = dto.End;
            CancellationDate = dto.CancellationDate;
            AvailableUntil = dto.AvailableUntil;
            LicensePlate = dto.LicensePlate;
            LicensePlateCountryCode = dto.LicensePlateCountryCode;
            CarType = dto.CarType;
            RealPrice = dto.RealPrice;
            ServiceFee = dto.ServiceFee;
            IsRatingEnabled = dto.IsRatingEnabled;
            RatingByDriver = dto.RatingByDriver;
            // Each price row becomes its own model; a missing list becomes an empty one rather
            // than null.
            Pricing = dto.Pricing?.Select(p => new OpenEndedPricingRowModel(p)).ToList() ?? new List<OpenEndedPricingRowModel>();
            PricingType = dto.PricingType;
            FreeMins = dto.FreeMins;
            WalkOutEnabled = dto.WalkOutEnabled;
            PaymentMode = dto.PaymentMode;
            // Stays null when the DTO has no company, and CompanyName then reads as null.
            Company = dto.Company != null ? new CompanyModel(dto.Company) : null;
        }
    }
}
