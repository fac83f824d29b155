/*
 * Describes one charger offered for picking: its identity, plug type, cable, power, whether it is
 * taken, and its price rows.
 */
using System.Collections.Generic;
using Talsalia.Helpers;
using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// A charger of the lot as offered for picking, with its prices.
    /// </summary>
    public class PickChargerRowModel
    {
        public long ChargerId { get; set; }
        public string Identification { get; set; }
        public PlugType ChargerPlugType { get; set; }
        public bool IsCableAttached { get; set; }
        public int ChargerMaxPower { get; set; }
        public bool Occupied { get; set; }
        public List<ChargingPriceRowModel> Pricing { get; set; }

        /// <summary>
        /// The price list starts empty rather than null, so a bound list can be shown before any
        /// rows are added.
        /// </summary>
        public PickChargerRowModel()
        {
            Pricing = new List<ChargingPriceRowModel>();
        }

        public string ChargerPlugTypeName => ChargerPlugType.ToDisplayName();
    }
}
