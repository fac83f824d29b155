using System;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// One pass in the bookings list and on the map, copied from a PassDto. The icon is kept as the
    /// image file name the server's PassIcon stands for.
    /// </summary>
    public class PassRowModel
    {
        public long PassId { get; set; }
        public long ParkingLotId { get; set; }
        public string ParkingLotName { get; set; }
        public Address ParkingLotAddress { get; set; }
        public string ParkingLotImage { get; set; }
        public long? PositionId { get; set; }
        public string PositionIdentification { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public string IconFileName { get; set; }
        public DateTime? PinnedDate { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsUnlimitedEntrance { get; set; }
        public PassUsageRestriction? PassUsageRestriction { get; set; }
        public int? UsageRestrictionFromHour { get; set; }
        public int? UsageRestrictionToHour { get; set; }
        public CompanyModel Company { get; set; }

        public PassRowModel()
        {
            ParkingLotAddress = new Address();
        }

        public PassRowModel(PassDto pass) : this()
        {
            LoadFormDto(pass);
        }

        /// <summary>
        /// A pass is pinned to the map while the server holds a pin date for it.
        /// </summary>
        public bool IsPinned => PinnedDate.HasValue;

        /// <summary>
        /// A pass without an end date never expires.
        /// </summary>
        public bool IsExpired => ValidTo.HasValue && ValidTo.Value <= DateTime.Now;

        public void LoadFormDto(PassDto pass)
        {
            PassId = pass.PassId;
            ParkingLotId = pass.ParkingLotId;
            ParkingLotName = pass.ParkingLotName;
            ParkingLotAddress = pass.ParkingLotAddress != null ? new Address(pass.ParkingLotAddress) : new Address();
            ParkingLotImage = pass.ParkingLotImage;
            PositionId = pass.PositionId;
            PositionIdentification = pass.PositionIdentification;
            ValidFrom = pass.ValidFrom;
            ValidTo = pass.ValidTo;
            IconFileName = pass.IconFileName.ToImageName();
            PinnedDate = pass.PinnedDate;
            IsDisabled = pass.IsDisabled;
            IsUnlimitedEntrance = pass.IsUnlimitedEntrance;
            PassUsageRestriction = pass.PassUsageRestriction;
            UsageRestrictionFromHour = pass.UsageRestrictionFromHour;
            UsageRestrictionToHour = pass.UsageRestrictionToHour;
            // A pass bought by the user has no company.
            Company = pass.Company != null ? new CompanyModel(pass.Company) : null;
        }
    }
}
