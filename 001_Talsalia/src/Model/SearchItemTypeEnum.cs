/*
 * The item kinds carry fixed numbers 0 to 3, so reordering them keeps their values.
 */
namespace Talsalia.Model
{
    public enum SearchItemTypeEnum
    {
        GoogleAddress = 0,
        AddressPreviouslyUsed = 1,
        ParkingLotPreviouslyUsed = 2,
        PlacesAddress = 3
    }
}
