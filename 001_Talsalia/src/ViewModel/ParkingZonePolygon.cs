/*
 * Map polygon overlay that also carries a parking zone code, stored through the base class's
 * SetField helper.
 */
using TK.CustomMap.Overlays;

namespace Talsalia.ViewModel
{
    public class ParkingZonePolygon : TKPolygon
    {
        private string _parkingZoneCode;

        public string ParkingZoneCode
        {
            get { return _parkingZoneCode; }
            set
            {
                SetField(ref _parkingZoneCode, value);
            }
        }
    }
}
