/*
 * Turns a street parking details DTO into display values for one list row: a zone label, start and
 * end date and time strings, whether the session is still running, and its gross price. The
 * constructor copies the DTO fields once, and the string properties are computed again on every
 * read from Start and End. The start date is blanked when it formats the same as the end date, so
 * a row shows a shared date only once.
 */
using System;

using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    public class StreetParkingRowModel
    {
        public long StreetParkingId { get; set; }
        public string ZoneCode { get; set; }
        public string Name { get; set; }
        public DateTime Start { get; set; }
        public DateTime? End { get; set; }
        /// <summary>
        /// A session with no End is treated as still running.
        /// </summary>
        public bool IsRunning { get { return !End.HasValue; } }
        /// <summary>
        /// Code "A1" with name "Center" gives "A1 (Center)"; a blank or whitespace name gives just
        /// "A1".
        /// </summary>
        public string ZoneInfo { get { return string.IsNullOrWhiteSpace(Name) ? ZoneCode : string.Format("{0} ({1})", ZoneCode, Name); } }
        public float TotalGrossPrice { get; set; }


        public StreetParkingRowModel(StreetParkingDetailsDto streetParking)
        {
            LoadFormDto(streetParking);
        }

        /// <summary>
        /// The DTO must have a non-null ZoneProfile and a Start with a value, or this throws; a
        /// missing price becomes 0.
        /// </summary>
        public void LoadFormDto(StreetParkingDetailsDto streetParking)
        {
            this.StreetParkingId = streetParking.StreetParkingId;
            this.ZoneCode = streetParking.ZoneProfile.ZoneCode;
            this.Name = streetParking.ZoneProfile.Name;
            this.Start = streetParking.Start.Value;
            this.End = streetParking.End;
            this.TotalGrossPrice = streetParking.TotalGrossPrice.GetValueOrDefault();
        }

        public string StartDateString
        {
            get
            {
                string dateString = String.Empty;

                dateString = DateToCustomStringConverter.DateToString(Start);

                // If the start date formats the same as the end date, only the end date shows it.
                if (dateString == this.EndDateString)
                {
                    dateString = String.Empty;
                }

                return dateString;
            }
        }

        public string StartTimeString
        {
            get
            {
                // This is 24-hour time, so 2:05 PM shows as "14:05".
                return Start.ToString("HH:mm");
            }
        }

        public string EndDateString
        {
            get
            {
                string dateString = String.Empty;

                if (End.HasValue)
                {
                    dateString = DateToCustomStringConverter.DateToString(End.Value);
                }
                else
                {
                    dateString = "";
                }

                return dateString;
            }
        }

        public string EndTimeString
        {
            get
            {
                string dateString = String.Empty;

                if (End.HasValue)
                {
                    dateString = End.Value.ToString("HH:mm");
                }
                else
                {
                    // A running session shows the localized open text instead of an end time.
                    dateString = TalsaliaResources.OpenText;
                }

                return dateString;
            }
        }
    }
}
