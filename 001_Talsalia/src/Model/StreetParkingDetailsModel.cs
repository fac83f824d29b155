using System;
using GalaSoft.MvvmLight;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// A street parking with its zone and discount. The empty model has an empty zone and no
    /// discount, so pages can read them before the details arrive.
    /// </summary>
    public class StreetParkingDetailsModel : ObservableObject
    {
        private long _streetParkingId;
        private DateTime? _start;
        private DateTime? _end;
        private StreetParkingZoneModel _zone;
        private StreetParkingDiscountModel _discount;

        public long StreetParkingId
        {
            get { return _streetParkingId; }
            set { Set(() => StreetParkingId, ref _streetParkingId, value); }
        }

        public DateTime? Start
        {
            get { return _start; }
            set { Set(() => Start, ref _start, value); }
        }

        public DateTime? End
        {
            get { return _end; }
            set { Set(() => End, ref _end, value); }
        }

        public StreetParkingZoneModel Zone
        {
            get { return _zone; }
            set { Set(() => Zone, ref _zone, value); }
        }

        public StreetParkingDiscountModel Discount
        {
            get { return _discount; }
            set { Set(() => Discount, ref _discount, value); }
        }

        public StreetParkingDetailsModel()
        {
            Zone = new StreetParkingZoneModel();
            Discount = new StreetParkingDiscountModel();
        }

        public StreetParkingDetailsModel(StreetParkingDetailsDto dto) : this()
        {
            LoadFormDto(dto);
        }

        private void LoadFormDto(StreetParkingDetailsDto dto)
        {
            StreetParkingId = dto.StreetParkingId;
            Start = dto.Start;
            End = dto.End;
            Zone = new StreetParkingZoneModel(dto.ZoneProfile);
            // A parking without a discount keeps the empty one, whose HasDiscount is false.
            if (dto.Discount != null)
            {
                Discount = new StreetParkingDiscountModel(dto.Discount);
            }
        }
    }
}
