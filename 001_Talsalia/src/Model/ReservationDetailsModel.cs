/*
 * Copies a ReservationDetailsDto into a bindable model through LoadFormDto, which the DTO
 * constructor calls and which can also be called again on an existing instance to refresh it. Only
 * RatingByDriver raises a change notification. The other properties are plain auto-properties, so
 * a reload updates their values without notifying. The computed flags derive the reservation's
 * state from the nullable end and cancellation dates, the price and the payment mode.
 */
using System;
using GalaSoft.MvvmLight;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// A fixed-duration reservation as shown while it is booked, ongoing or finished, copied from a
    /// ReservationDetailsDto.
    /// </summary>
    public class ReservationDetailsModel : ObservableObject
    {
        /// <summary>
        /// Backing field for the only property that notifies on change.
        /// </summary>
        private int? _ratingByDriver;

        public long ReservationId { get; set; }
        public long ParkingLotId { get; set; }
        public string ParkingLotName { get; set; }
        public Address ParkingLotAddress { get; set; }
        public string ParkingLotDefaultImageUrl { get; set; }
        public string PositionIdentification { get; set; }
        public DateTime PlannedStart { get; set; }
        public DateTime PlannedEnd { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public DateTime? CancellationDate { get; set; }
        public string LicensePlate { get; set; }
        public string LicensePlateCountryCode { get; set; }
        public CarType CarType { get; set; }
        public float? EstimatedPrice { get; set; }
        public float? RealPrice { get; set; }
        public float ServiceFee { get; set; }
        public int? AlertBeforeMins { get; set; }
        public bool IsRatingEnabled { get; set; }
        public bool WalkOutEnabled { get; set; }
        public PaymentMode PaymentMode { get; set; }
        public CompanyModel Company { get; set; }

        public int? RatingByDriver
        {
            get { return _ratingByDriver; }
            set { Set(() => RatingByDriver, ref _ratingByDriver, value); }
        }

        /// <summary>
        /// End and CancellationDate decide the state. With End null and CancellationDate set the
        /// result is true; with both null the reservation counts as booked or ongoing and the
        /// result is false.
        /// </summary>
        public bool IsFinishedOrCancelled => End.HasValue || CancellationDate.HasValue;

        public bool HasRealPrice => RealPrice.HasValue;

        /// <summary>
        /// A reservation counts as paid by the company only in the COMPANY payment mode; every
        /// other mode gives false.
        /// </summary>
        public bool IsCostBearedByCompany => PaymentMode == PaymentMode.COMPANY;

        /// <summary>
        /// Gives null when no company is attached, as happens after a DTO without one.
        /// </summary>
        public string CompanyName => Company?.CustomerCompanyName;

        public ReservationDetailsModel()
        {
            // Starts with an empty Address so that ParkingLotAddress is not null even before any
            // DTO is loaded.
            ParkingLotAddress = new Address();
        }

        public ReservationDetailsModel(ReservationDetailsDto dto) : this()
        {
            LoadFormDto(dto);
        }

        /// <summary>
        /// A fixed-duration reservation always has a planned end; a missing one reads as the
        /// planned start.
        /// </summary>
        public void LoadFormDto(ReservationDetailsDto dto)
        {
            ReservationId = dto.ReservationId;
            ParkingLotId = dto.ParkingLotId;
            ParkingLotName = dto.ParkingLotName;
            // Keeps that rule on reload: a DTO without an address still leaves an empty Address in
            // place rather than null.
            ParkingLotAddress = dto.ParkingLotAddress != null ? new Address(dto.ParkingLotAddress) : new Address();
            ParkingLotDefaultImageUrl = dto.ParkingLotDefaultImageUrl;
            PositionIdentification = dto.ParkingPositionIdentification;
            PlannedStart = dto.PlannedStart;
            // Example: with PlannedStart 10:00 and no PlannedEnd, PlannedEnd also becomes 10:00,
            // giving a zero-length span.
            PlannedEnd = dto.PlannedEnd ?? dto.PlannedStart;
            Start = dto.Start;
            End = dto.End;
            CancellationDate = dto.CancellationDate;
            LicensePlate = dto.LicensePlate;
            LicensePlateCountryCode = dto.LicensePlateCountryCode;
            CarType = dto.CarType;
            EstimatedPrice = dto.EstimatedPrice;
            RealPrice = dto.RealPrice;
            ServiceFee = dto.ServiceFee;
            AlertBeforeMins = dto.AlertBeforeMins;
            IsRatingEnabled = dto.IsRatingEnabled;
            // Goes through the notifying setter, so a reload that changes the rating updates any
            // bound rating control.
            RatingByDriver = dto.RatingByDriver;
            WalkOutEnabled = dto.WalkOutEnabled;
            PaymentMode = dto.PaymentMode;
            // Company is null when the DTO has none, and CompanyName then reads null.
            Company = dto.Company != null ? new CompanyModel(dto.Company) : null;
        }
    }
}
