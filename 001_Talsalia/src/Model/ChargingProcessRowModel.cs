/*
 * Holds one charging process as a display row. It copies ids, parking lot name and address, start
 * and end times and the gross price from a ChargingProcessDto, then exposes them as formatted date
 * and time strings. A missing end time means the process is still running, and the end strings are
 * then empty.
 */
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using System;
using System.Collections.Generic;

namespace Talsalia.Model
{
    public class ChargingProcessRowModel
    {
        public long ChargingProcessId { get; set; }
        public long ParkingLotId { get; set; }
        public string ParkingLotName { get; set; }
        public Address ParkingLotAddress { get; set; }
        public DateTime Start { get; set; }
        public DateTime? End { get; set; }

        public float TotalGrossPrice { get; set; }

        public ChargingProcessRowModel()
        {
            // Reads of the address before any load see an empty Address rather than null.
            ParkingLotAddress = new Address();
        }

        /// <summary>
        /// Runs the parameterless constructor first; LoadFromDto then replaces that placeholder
        /// address.
        /// </summary>
        public ChargingProcessRowModel(ChargingProcessDto charging) : this()
        {
            LoadFromDto(charging);
        }

        public bool IsRunning
        {
            // A process counts as running for as long as no end time is set.
            get { return !End.HasValue; }
        }

        public string StartDateString => DateToCustomStringConverter.DateToString(Start);
        /// <summary>
        /// 24-hour format, so 2:05 pm shows as 14:05.
        /// </summary>
        public string StartTimeString => Start.ToString("HH:mm");
        public string EndDateString
        {
            get
            {
                // Stays empty while the process is running.
                var str = string.Empty;
                if (End.HasValue)
                {
                    str = DateToCustomStringConverter.DateToString(End.Value);
                }
                return str;
            }
        }
        public string EndTimeString
        {
            get
            {
                var str = string.Empty;
                if (End.HasValue)
                {
                    str = End.Value.ToString("HH:mm");
                }
                return str;
            }
        }

        public string Info
        {
            get
            {
                // Every row returns the same resource label.
                return TalsaliaResources.ChargingProcessLabelText;
            }
        }

        public void LoadFromDto(ChargingProcessDto charging)
        {
            // charging must not be null; each call overwrites all fields.
            ChargingProcessId = charging.ChargingProcessId;
            ParkingLotId = charging.ParkingLotId;
            ParkingLotName = charging.ParkingLotName;
            ParkingLotAddress = new Address(charging.ParkingLotAddress);
            Start = charging.ChargeStart;
            End = charging.ChargeEnd;
            // A missing price becomes 0.
            TotalGrossPrice = charging.TotalGrossPrice.GetValueOrDefault();
        }
    }
}
