using Talsalia.Service.Dto;

namespace Talsalia.Model
{
    /// <summary>
    /// One entry of the vehicle type picker.
    /// </summary>
    public class CarTypePickerItem
    {
        public CarType CarType { get; set; }
        public string CarTypeDisplayName { get; set; }
    }
}
