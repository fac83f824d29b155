/*
 * Lists push notification event names as string constants, grouped into street, open-ended, pass
 * and instant parking, charging and parking lot events.
 */
namespace Talsalia.Helpers {
    public class PushNotificationEvents {
        /// <summary>
        /// Each value is its constant's name in lower case, so the two can be matched by eye and a
        /// new event should follow that pattern.
        /// </summary>
        public const string STREET_PARKING_STARTED_BY_USER = "street_parking_started_by_user";
        public const string STREET_PARKING_STARTED_RENEW = "street_parking_started_renew";
        public const string STREET_PARKING_STOPPED_BY_USER = "street_parking_stopped_by_user";
        public const string STREET_PARKING_STOPPED_AUTOMATICALLY = "street_parking_stopped_automatically";
        public const string STREET_PARKING_STOPPED_AUTOMATICALLY_WILL_RESTART = "street_parking_stopped_automatically_will_restart";
        public const string STREET_PARKING_STARTED_LATER = "street_parking_started_later";
        public const string STREET_PARKING_WILL_STOP_AUTOMATICALLY = "street_parking_will_stop_automatically";
        public const string STREET_PARKING_WILL_STOP_AUTOMATICALLY_ZONE_OPERATION_END = "street_parking_will_stop_automatically_zone_operation_end";
		public const string STREET_PARKING_CHARGING_STOPPED = "street_parking_charging_stopped";
        public const string STREET_PARKING_TO_STOP_REMINDER = "street_parking_to_stop_reminder";
        /// <summary>
        /// Open-ended, pass and instant parking each have only a started and a stopped event,
        /// unlike the larger street parking set above.
        /// </summary>
        public const string OPEN_ENDED_PARKING_STARTED = "open_ended_parking_started";
        public const string OPEN_ENDED_PARKING_STOPPED = "open_ended_parking_stopped";
        public const string PASS_PARKING_STARTED = "pass_parking_started";
        public const string PASS_PARKING_STOPPED = "pass_parking_stopped";
        public const string INSTANT_PARKING_STARTED = "instant_parking_started";
        public const string INSTANT_PARKING_STOPPED = "instant_parking_stopped";
        /// <summary>
        /// These charging events are separate from the street parking charging event above, which
        /// has its own name.
        /// </summary>
        public const string CHARGING_STARTED = "charging_started";
        public const string CHARGING_STOPPED = "charging_stopped";
        public const string PARKING_LOT_WILL_CLOSE = "parking_lot_will_close";
        public const string PARKING_LOT_CLOSED = "parking_lot_closed";
    }
}
