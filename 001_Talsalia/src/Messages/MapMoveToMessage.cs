/*
 * Map target as Lat and Lng doubles plus a Radius double.
 */
namespace Talsalia.Messages
{
    public class MapMoveToMessage
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public double Radius { get; set; }
    }
}
