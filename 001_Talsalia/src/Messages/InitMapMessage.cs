/*
 * Five options for a map setup request; all start false, RefreshActivities explicitly and the
 * others by bool default.
 */
namespace Talsalia.Messages
{
    public class InitMapMessage
    {
        public bool LocalizeUser { get; set; }

        public bool UseSearchPositionIfAvailable { get; set; }

        public bool RefreshPinsOrZones { get; set; }

        public bool RefreshActivities {get;set;} = false;

        public bool ResetZoom { get; set; }
    }
}
