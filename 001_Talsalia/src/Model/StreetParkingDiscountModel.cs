/*
 * Observable model of a street parking discount, built from a StreetParkingDiscountDto. The type
 * is stored upper-cased, and the multiplier drives a derived percentage text and a HasDiscount
 * flag.
 */
using System;
using Talsalia.Service.Dto;
using GalaSoft.MvvmLight;

namespace Talsalia.Model
{
    public class StreetParkingDiscountModel : ObservableObject
    {
        private string _discountType;
        private float? _discountMultiplier;

        public string DiscountType
        {
            get { return _discountType; }
            set { Set(() => DiscountType, ref _discountType, value); }
        }

        public float? DiscountMultiplier
        {
            get { return _discountMultiplier; }
            set
            {
                // Set returns true only when the value actually changes, so the two derived
                // properties are re-announced only then.
                if (Set(() => DiscountMultiplier, ref _discountMultiplier, value))
                {
                    RaisePropertyChanged(() => DiscountMultiplierText);
                    RaisePropertyChanged(() => HasDiscount);
                }
            }
        }

        /// <summary>
        /// Shows the reduction, not the multiplier: 0.75 gives (1 − 0.75) × 100 = 25, so "25%";
        /// null gives null.
        /// </summary>
        public string DiscountMultiplierText => DiscountMultiplier.HasValue ? $"{((1 - DiscountMultiplier) * 100)}%" : default(string);

        public bool HasDiscount => _discountMultiplier > 0f;

        public StreetParkingDiscountModel()
        {
        }

        public StreetParkingDiscountModel(StreetParkingDiscountDto dto) : this()
        {
            LoadFromDto(dto);
        }

        private void LoadFromDto(StreetParkingDiscountDto dto)
        {
            // A blank or null type leaves DiscountType untouched; otherwise "student", for
            // example, is stored as "STUDENT".
            if (!string.IsNullOrWhiteSpace(dto.DiscountType))
            {
                DiscountType = dto.DiscountType.ToUpperInvariant();
            }

            DiscountMultiplier = dto.DiscountMultiplier;
        }
    }
}
