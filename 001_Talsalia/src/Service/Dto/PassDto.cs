/*
 * Maps a parking pass for a lot, with an optional position, validity window, icon, pin date, usage
 * restrictions and company. It also maps PassIcon values to image file names in both directions.
 * ToImageName and ToPinIcon read the same four-entry dictionary, so the two directions agree while
 * file names stay unique.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talsalia.Service.Dto
{
    public class PassDto
    {
        /// <summary>
        /// Sets Custom1 as the default icon, so a reply without iconFileName keeps it.
        /// </summary>
        public PassDto()
        {
            this.IconFileName = PassIcon.Custom1;
        }

        [JsonProperty(PropertyName = "passId")]
        public long PassId { get; set; }

        [JsonProperty(PropertyName = "parkingLotId")]
        public long ParkingLotId { get; set; }

        [JsonProperty(PropertyName = "parkingLotName")]
        public string ParkingLotName { get; set; }

        [JsonProperty(PropertyName = "parkingLotAddress")]
        public AddressDto ParkingLotAddress { get; set; }

        [JsonProperty(PropertyName = "parkingLotImage")]
        public string ParkingLotImage { get; set; }

        [JsonProperty(PropertyName = "positionId")]
        public long? PositionId { get; set; }

        [JsonProperty(PropertyName = "positionIdentification")]
        public string PositionIdentification { get; set; }

        [JsonProperty(PropertyName = "validFrom")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime ValidFrom { get; set; }

        /// <summary>
        /// Nullable end date, while ValidFrom is not nullable.
        /// </summary>
        [JsonProperty(PropertyName = "validTo")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? ValidTo { get; set; }

        [JsonProperty(PropertyName = "iconFileName")]
        public PassIcon IconFileName { get; set; }

        [JsonProperty(PropertyName = "disabled")]
        public bool IsDisabled { get; set; }

        [JsonProperty(PropertyName = "pinnedDate")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime? PinnedDate { get; set; }

        [JsonProperty(PropertyName = "unlimitedEntrance")]
        public bool IsUnlimitedEntrance { get; set; }

        [JsonProperty(PropertyName = "passUsageRestriction")]
        public PassUsageRestriction? PassUsageRestriction { get; set; }

        /// <summary>
        /// Hour bounds for the usage restriction; each is nullable and taken as sent.
        /// </summary>
        [JsonProperty(PropertyName = "usageRestrictionFromHour")]
        public int? UsageRestrictionFromHour { get; set; }

        [JsonProperty(PropertyName = "usageRestrictionToHour")]
        public int? UsageRestrictionToHour { get; set; }

        [JsonProperty(PropertyName = "company")]
        public CustomerCompanyDto Company { get; set; }
    }

    internal static class PassIconExtensions
    {
        /// <summary>
        /// Looks the file name up directly, so a PassIcon value with no entry throws
        /// KeyNotFoundException. Example: Work gives work.png.
        /// </summary>
        public static string ToImageName(this PassIcon passIcon)
        {
            return iconAndImage[passIcon];
        }

        /// <summary>
        /// Reverse lookup with an ordinal, case-sensitive match: heart.png gives Custom2, while
        /// Heart.png or null throws ArgumentOutOfRangeException.
        /// </summary>
        public static PassIcon ToPinIcon(this string fileName)
        {
            if (iconAndImage.ContainsValue(fileName))
            {
                // First cannot fail here because ContainsValue has just found a match, and unique
                // file names make the key unambiguous.
                return iconAndImage.First(x => x.Value == fileName).Key;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(fileName));
            }
        }

        /// <summary>
        /// Serves both lookups; a PassIcon value added without an entry here makes ToImageName
        /// throw for it.
        /// </summary>
        static Dictionary<PassIcon, string> iconAndImage = new Dictionary<PassIcon, string>()
            {
                { PassIcon.Home, "home.png" },
                { PassIcon.Work, "work.png" },
                { PassIcon.Custom1, "pass.png" },
                { PassIcon.Custom2, "heart.png" }
            };
    }
}
