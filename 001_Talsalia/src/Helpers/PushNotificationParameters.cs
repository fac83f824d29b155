/*
 * Holds string constants for notification action identifiers and for the keys of their parameters.
 */
namespace Talsalia.Helpers {
    /// <summary>
    /// Action identifiers carry the "Talsalia." prefix; parameter keys are camelCase except
    /// NOTIFICATION_ID.
    /// </summary>
    public class PushNotificationParameters {
        public const string ACTION_RESTART_STREET_PARKING = "Talsalia.RESTART_STREET_PARKING";
        /// <summary>
        /// The first two action values drop the ACTION_ part of the constant name while the later
        /// ones keep it, so each value must be copied exactly rather than derived from its name.
        /// </summary>
        public const string ACTION_TURN_ON_AUTOMATIC_RESTART_STREET_PARKING = "Talsalia.TURN_ON_AUTOMATIC_RESTART_STREET_PARKING";
        public const string ACTION_TURN_ON_AUTOMATIC_RESTART_OVERNIGHT_STREET_PARKING = "Talsalia.ACTION_TURN_ON_AUTOMATIC_RESTART_OVERNIGHT_STREET_PARKING";
        /// <summary>
        /// The four postpone actions differ only in their numeric suffix, which appears in both
        /// name and value.
        /// </summary>
        public const string ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_15 = "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_15";
        public const string ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_30 = "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_30";
        public const string ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_45 = "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_45";
        public const string ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_60 = "Talsalia.ACTION_POSTPONE_STREET_PARKING_REMINDER_BY_60";
        /// <summary>
        /// The parameter keys name a street parking, reservation or charging process id, a category
        /// and an async flag.
        /// </summary>
        public const string ACTION_PARAM_STREET_PARKING_ID = "streetParkingId";
        public const string ACTION_PARAM_RESERVATION_ID = "reservationId";
        public const string ACTION_PARAM_CHARGING_PROCESS_ID = "chargingProcessId";
        public const string ACTION_PARAM_CATEGORY = "category";
        public const string ACTION_PARAM_ASYNC = "async";
        public const string NOTIFICATION_ID_KEY = "NOTIFICATION_ID";
    }
}
