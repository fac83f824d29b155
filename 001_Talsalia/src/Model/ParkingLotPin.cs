using TK.CustomMap;

namespace Talsalia.Model
{
    /// <summary>
    /// A parking lot's pin on the map. The pin's title and subtitle are drawn on the pin itself
    /// (the lowest price and its currency); IsOpen tells whether the lot has a free position for
    /// the searched time.
    /// </summary>
    public class ParkingLotPin : TKCustomMapPin
    {
        private long _parkingLotId;
        private string _parkingLotName;
        private string _pinTitle;
        private string _pinSubTitle;
        private float _pinTitleVerticalCorrection;
        private bool _isOpen;

        public long ParkingLotId { get => _parkingLotId; set => SetField(ref _parkingLotId, value); }
        public string ParkingLotName { get => _parkingLotName; set => SetField(ref _parkingLotName, value); }
        public string PinTitle { get => _pinTitle; set => SetField(ref _pinTitle, value); }
        public string PinSubTitle { get => _pinSubTitle; set => SetField(ref _pinSubTitle, value); }

        /// <summary>
        /// How far up the pin image the title is drawn, as a fraction of the image's height.
        /// </summary>
        public float PinTitleVerticalCorrection { get => _pinTitleVerticalCorrection; set => SetField(ref _pinTitleVerticalCorrection, value); }

        public bool IsOpen { get => _isOpen; set => SetField(ref _isOpen, value); }
    }
}
