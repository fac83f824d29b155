/*
 * Holds one reservation for display, copied from a ReservationDto either by the constructor or by
 * a later call to LoadFormDto. Its computed properties turn that state into display values. Actual
 * start and end times take precedence over planned ones. A cancellation date or a pass id
 * overrides the progress-based status text. Every value is recomputed on each read, so nothing is
 * cached between the stored fields and the derived strings.
 */
using System;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    public class ReservationRowModel
    {
        public long ReservationId { get; set; }
        public long ParkingLotId { get; set; }
        public string ParkingLotName { get; set; }
        public Address ParkingLotAddress { get; set; }
        public DateTime PlannedStart { get; set; }
        public DateTime? PlannedEnd { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public DateTime? CancellationDate { get; set; }
        public float TotalGrossPrice { get; set; }
        public long? PassId { get; set; }

        public ReservationRowModel()
        {
        }

        /// <summary>
        /// Delegates to LoadFormDto, so a null reservation fails there when its members are read.
        /// </summary>
        public ReservationRowModel(ReservationDto reservation) : this()
        {
            LoadFormDto(reservation);
        }

        /// <summary>
        /// Overwrites every stored field, so calling it again on an existing row fully replaces the
        /// earlier reservation's data.
        /// </summary>
        public void LoadFormDto(ReservationDto reservation)
        {
            ReservationId = reservation.ReservationId;
            ParkingLotId = reservation.ParkingLotId;
            ParkingLotName = reservation.ParkingLotName;
            ParkingLotAddress = new Address(reservation.ParkingLotAddress);
            PlannedStart = reservation.PlannedStart;
            PlannedEnd = reservation.PlannedEnd;
            Start = reservation.Start;
            End = reservation.End;
            CancellationDate = reservation.CancellationDate;
            // A missing price becomes 0 rather than null.
            TotalGrossPrice = reservation.TotalGrossPrice.GetValueOrDefault();
            PassId = reservation.PassId;
        }

       /// <summary>
       /// Reservations paid with a pass carry no price to show.
       /// </summary>
       public bool IsPriceVisible => !PassId.HasValue;

        /// <summary>
        /// Uses the actual start if one exists, otherwise the planned start.
        /// </summary>
        public string StartDateString
        {
            get
            {
                var presentedDate = string.Empty;
                if (Start != null)
                {
                    presentedDate =
                        DateToCustomStringConverter.DateToString(Start.Value);
                }
                else
                {
                   presentedDate =
                       DateToCustomStringConverter.DateToString(PlannedStart);
                }

                // If the formatted start matches the formatted end, the start is blanked so the
                // same text is not shown twice.
                if (presentedDate == EndDateString)
                {
                    presentedDate = string.Empty;
                }
                
                return presentedDate;
            }
        }
        
        public string StartTimeString
        {
            get
            {
                var presentedTime = string.Empty;
                if (Start != null)
                {
                    // HH:mm is a 24-hour clock, so 14:05 shows as "14:05", not "2:05".
                    presentedTime = Start.Value.ToString("HH:mm");
                }
                else
                {
                    presentedTime = PlannedStart.ToString("HH:mm");
                }

                return presentedTime;
            }
        }
        
        /// <summary>
        /// Falls back from the actual end to the planned end, and to an empty string when neither
        /// exists.
        /// </summary>
        public string EndDateString
        {
            get
            {
                var presentedDate = string.Empty;
                
                if (End != null)
                {
                    presentedDate = DateToCustomStringConverter.DateToString(End.Value);
                }
                else if (PlannedEnd != null)
                {
                    presentedDate = DateToCustomStringConverter.DateToString(PlannedEnd.Value);
                }
                else
                {
                    presentedDate = "";
                }

                return presentedDate;
            }
        }
        
        public string EndTimeString
        {
            get
            {
                var presentedTime = string.Empty;

                if (End != null)
                {
                    presentedTime = End.Value.ToString("HH:mm");
                }
                else if(PlannedEnd != null)
                {
                    presentedTime = PlannedEnd.Value.ToString("HH:mm");
                }
                else
                {
                    // With no actual or planned end, the reservation is open-ended, so a text
                    // label replaces the time.
                    presentedTime = TalsaliaResources.OpenText;
                }

                return presentedTime;
            }
        }
        

        /// <summary>
        /// Checks are ordered: cancellation wins over a pass, a pass wins over progress, and
        /// progress runs finished, parking, booking. For example, a cancelled reservation that also
        /// has a pass shows the cancelled label.
        /// </summary>
        public string Info
        {
            get
            {
                var info = string.Empty;
                if (CancellationDate != null)
                {
                    info = TalsaliaResources.CancelledParkingLabelText;
                    return info;
                }

                if (PassId.HasValue)
                {
                    info = TalsaliaResources.ParkingWithPassLabelText;
                    return info;
                }

                if (End != null)
                {
                    info = TalsaliaResources.FinishedParkingLabelText;
                }
                else if (Start != null)
                {
                    info = TalsaliaResources.ParkingLabelText;
                }
                else
                {
                    info = TalsaliaResources.BookingLabelText;
                }

                return info;
            }
        }

        public bool IsRunning
        {
            get
            {
                bool isRunninng = false;
                // Running means started, not yet ended, and not cancelled.
                if (Start != null && End == null && CancellationDate == null)
                {
                    isRunninng = true;
                }

                return isRunninng;
            }
        }

        public bool IsUpcoming
        {
            get
            {
                bool isUpcoming = false;
                // DateTime.Now is local time, so the result depends on the device clock and time
                // zone.
                var todaysDateTime = DateTime.Now;
                // Compares against PlannedEnd, not PlannedStart. A null PlannedEnd makes the
                // lifted comparison false, so open-ended reservations are never upcoming. A
                // booking whose planned start has passed still counts until its planned end.
                if (Start == null && CancellationDate == null && PlannedEnd > todaysDateTime)
                {
                    isUpcoming = true;
                }

                return isUpcoming;
            }
        }
    }
}
