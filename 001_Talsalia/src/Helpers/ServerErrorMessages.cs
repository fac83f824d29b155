/*
 * Turns error codes sent by the server into text for the user. The constants hold the code
 * strings, and each value doubles as the key looked up in the
 * Talsalia.Resource.ServerErrorMessages resource set. The single-code overload does the lookup and
 * falls back to the raw code when no text is found. The list overload runs each code through it
 * and joins the results with newlines, so a response carrying several errors becomes one
 * multi-line message.
 */
using System;
using System.Collections.Generic;

using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Talsalia.Helpers
{
    /// <summary>
    /// Holds no state: every member is a constant or a static method, so it is used without an
    /// instance.
    /// </summary>
    public class ServerErrorMessages
    {
        /// <summary>
        /// Each value is both the string matched against a server error code and the resource key
        /// for its text. Renaming a value without renaming the resource entry leaves that code
        /// showing as raw text.
        /// </summary>
        public const string ERROR_CODE_AUTHENTICATION_FAILURE = "error_authentication";
        public const string ERROR_CODE_UNKNOWN = "error_unknown";
        public const string ERROR_CODE_EMAIL_REQUIRED = "error_email_required";
        public const string ERROR_CODE_FULLNAME_REQUIRED = "error_fullname_required";
        public const string ERROR_CODE_PHONE_REQUIRED = "error_phone_required";
        public const string ERROR_CODE_PLATE_REQUIRED = "error_plate_required";
        public const string ERROR_CODE_PASSWORD_REQUIRED = "error_password_required";
        public const string ERROR_CODE_EMAIL_DUPLICATE = "error_email_duplicate";
        public const string ERROR_OAUTH_DUPLICATE = "error_oauth_duplicate";
        public const string ERROR_INVALID_PHONE_NUMBER = "error_invalid_phone_number";
        public const string ERROR_USER_DISABLED = "error_user_disabled";
        public const string ERROR_CODE_INVALID_POSITION_ID = "error_invalid_position_id";
        public const string ERROR_CODE_POSITION_UNAVAILABLE = "error_position_unavailable";
        public const string ERROR_CODE_NO_CAR = "error_no_car";
        public const string ERROR_CODE_NO_BANKCARD = "error_no_bankcard";
        public const string ERROR_CODE_PHONE_NOT_VALIDATED = "error_phone_not_validated";
        public const string ERROR_CODE_BALANCE_NEGATIVE = "error_balance_negative";
        public const string ERROR_CODE_INVALID_GATE_IDENTIFICATION = "error_invalid_gate_identification";
        public const string ERROR_CODE_NO_GATES_FOUND = "error_no_gates";
        public const string ERROR_CODE_EXISTING_RESERVATIONS_ON_LOT = "error_existing_reservations_on_lot";
        public const string ERROR_CODE_CANCEL_AFTER_START = "error_cancel_after_start";
        public const string ERROR_CODE_NOT_CANCELLABLE = "error_not_cancellable";
        public const string ERROR_CODE_PARKING_NOT_EXTENDABLE = "error_parking_not_extendable";
        public const string ERROR_CODE_RESERVATION_NOT_STARTABLE = "error_reservation_not_startable";
        public const string ERROR_CODE_EXISTING_CAR_IN_LOT = "error_existing_car_in_lot";
        /// <summary>
        /// Has the same value as ERROR_BANKCARD_NOT_DELETABLE below, so both names compare equal
        /// and resolve to one localized message.
        /// </summary>
        public const string ERROR_CODE_BANK_CARD_NOT_DELETABLE = "error_bankcard_not_deletable";
        public const string ERROR_CODE_CAR_NOT_DELETABLE = "error_car_not_deletable";
        public const string ERROR_CODE_RESERVATION_INVALID_DATE = "error_reservation_date_invalid";
        public const string ERROR_CODE_RESERVATION_WALKOUT_NOT_ALLOWED = "error_walkout_not_allowed";
        public const string ERROR_CODE_RESERVATION_ALREADY_ENDED = "error_reservation_already_ended";
        public const string ERROR_CODE_RESERVATION_ALREADY_STARTED = "error_reservation_already_started";
        public const string ERROR_CODE_NO_DEBT = "error_no_debt";
        public const string ERROR_CODE_DEBT_PAYMENT_IN_PROGRESS = "error_debt_payment_in_progress";
        public const string ERROR_CODE_DEBT_PAYMENT_FAILED = "error_debt_payment_failed";
        public const string ERROR_CODE_INVALID_GUEST_RESERVATION_ID = "error_invalid_guest_reservation_id";
        public const string ERROR_CODE_GUEST_RESERVATION_ALREADY_ACCEPTED = "error_guest_reservation_already_accepted";
        public const string ERROR_CODE_GUEST_RESERVATION_CANCELLED = "error_guest_reservation_cancelled";
        public const string ERROR_CODE_GUEST_RESERVATION_EXPIRED = "error_guest_reservation_expired";
        public const string ERROR_CODE_COUPON_CODE_INVALID = "error_coupon_code_invalid";
        public const string ERROR_CODE_COUPON_ALREADY_ADDED = "error_coupon_already_added";
        public const string ERROR_CODE_INVITATION_COUPON_ALREADY_ADDED = "error_invitation_coupon_already_added";
        public const string ERROR_CODE_COUPON_EXPIRED = "error_coupon_expired";
        public const string ERROR_CODE_COUPON_NOT_STARTED = "error_coupon_not_started";
        public const string ERROR_CAR_DUPLICATE = "error_car_duplicate";
        public const string ERROR_OPEN_GATE = "error_open_gate";
        public const string ERROR_CODE_OPEN_GATE_ERROR_LOOP = "error_open_gate_loop";
        public const string ERROR_CODE_PASS_NOT_VALID = "error_pass_not_valid";
        public const string ERROR_CODE_PASS_USED = "error_pass_used";
        public const string ERROR_CODE_NO_FREE_POSITION = "error_no_free_position";

        public const string ERROR_ONLY_WITH_PASS = "error_only_with_pass";

        public const string ERROR_CODE_CHARGER_OCCUPIED = "error_charger_occupied";
        public const string ERROR_CODE_INVALID_CHARGER_ID = "error_invalid_charger_id";
        public const string ERROR_CODE_CHARGER_ERROR = "error_charger_error";
        public const string ERROR_CODE_INVALID_CHARGE_ID = "error_invalid_charge_id";
        public const string ERROR_CODE_CHARGING_ALREADY_STOPPED = "error_charging_already_stopped";
        public const string ERROR_CHARGING_NOT_STOPPABLE = "error_charging_not_stoppable";

        public const string ERROR_CODE_LICENSE_PLATE_NOT_UNIQUE = "error_license_plate_not_unique";

        public const string ERROR_BANKCARD_CVC_INVALID = "error_bankcard_cvc_invalid";
        public const string ERROR_BANKCARD_DATA_INCOMPLETE = "error_bankcard_data_incomplete";
        public const string ERROR_BANKCARD_EXPIRED = "error_bankcard_expired";
        public const string ERROR_BANKCARD_EXPIRY_INVALID = "error_bankcard_expiry_invalid";
        public const string ERROR_BANKCARD_INACTIVE = "error_bankcard_inactive";
        public const string ERROR_BANKCARD_NOT_AUTHORIZED = "error_bankcard_not_authorized";
        public const string ERROR_BANKCARD_NOT_DELETABLE = "error_bankcard_not_deletable";
        public const string ERROR_BANKCARD_NUMBER_INVALID = "error_bankcard_number_invalid";
        public const string ERROR_BANKCARD_OWNER_INVALID = "error_bankcard_owner_invalid";

        /// <summary>
        /// The ongoing-notification constant keeps the ERROR_CODE_ prefix while its neighbours do
        /// not; only the string values matter for lookup and comparison, so the prefix has no
        /// effect.
        /// </summary>
        public const string ERROR_CAR_STREET_PARKING_MULTIPLE = "error_car_street_parking_multiple";
        public const string ERROR_STREET_PARKING_NOT_STOPPABLE = "error_street_parking_not_stoppable";
        public const string ERROR_STREET_PARKING_NOT_AVAILABLE_FOR_TYPE = "error_street_parking_not_available_for_type";
        public const string ERROR_STREET_PARKING_ALREADY_ENDED = "error_street_parking_already_ended";
        public const string ERROR_CODE_STREET_PARKING_ONGOING_NOTIFICATION_INVALID_DATE = "error_street_parking_ongoing_notification_invalid_date";
        public const string ERROR_STREET_PARKING_ALREADY_STOPPING = "error_street_parking_already_stopping";
        public const string ERROR_STREET_PARKING_STARTUP_IN_PROGRESS = "error_street_parking_startup_in_progress";

        public const string ERROR_INVITATION_ALREADY_CANCELLED = "error_invitation_cancelled";
        public const string ERROR_INVITATION_ALREADY_USED = "error_invitation_used";
        public const string ERROR_INVITATION_CODE_INVALID = "error_invitation_code_invalid";
        public const string ERROR_NO_COMPANY_MEMBER = "error_no_company_member";
        public const string ERROR_NO_COMPANY_RIGHTS = "error_no_company_rights";
        public const string ERROR_NO_COMPANY_BANK_CARD = "error_no_company_bankcard";
        public const string ERROR_COMPANY_BALANCE_NEGATIVE = "error_company_balance_negative";

        public const string ERROR_ALREADY_COMPANY_MEMBER = "error_already_company_member";
        public const string ERROR_COMPANY_RESERVATION_DATE_INVALID = "error_company_reservation_date_invalid";
        public const string ERROR_COMPANY_RESERVATION_NO_RIGHTS = "error_company_reservation_no_rights";
        public const string ERROR_COMPANY_POSITION_UNAVAILABLE = "error_company_position_unavailable";
        public const string ERROR_RESERVATION_TOO_SHORT = "error_reservation_too_short";
        public const string ERROR_MEMBER_ANOTHER_COMPANY = "error_member_another_company";
        public const string ERROR_POSITION_OCCUPIED = "error_position_occupied";

        /// <summary>
        /// Returns an empty string for a null, empty or whitespace code without touching the
        /// resources. Otherwise it asks the resource manager, which uses the current UI culture. If
        /// that yields null (no such key) or only whitespace, the code itself is returned, so a
        /// non-blank code always gives non-blank text. Example: "error_no_car" with an entry gives
        /// its text; "error_xyz" with none gives "error_xyz".
        /// </summary>
        public static string GetLocalizedMessage(string messageCode)
        {
            string locMessage = String.Empty;
            
            if(!String.IsNullOrWhiteSpace(messageCode)){
                // Fully qualified because this helper has the same simple name as the resource
                // class. Unqualified, the name would bind to this class, which has no
                // ResourceManager.
                locMessage = Talsalia.Resource.ServerErrorMessages.ResourceManager.GetString(messageCode);

                if(String.IsNullOrWhiteSpace(locMessage))
                {
                    locMessage = messageCode;
                }
            }

            return locMessage;
        }

        /// <summary>
        /// A null or empty list gives an empty string. Each code goes through the single-code
        /// overload, which returns blank text only for a blank code, so only null or whitespace
        /// entries are dropped. Example: ["error_no_car", null, "error_xyz"] gives the no-car text,
        /// a newline, then "error_xyz".
        /// </summary>
        public static string GetLocalizedMessage(List<string> messageCodes)
        {
            string locMessage = String.Empty;

            if (messageCodes != null)
            {
                foreach (string msgCode in messageCodes)
                {
                    string singleLocMessage = GetLocalizedMessage(msgCode);

                    if (!String.IsNullOrWhiteSpace(singleLocMessage))
                    {
                        // A newline is appended after every kept message, which leaves one
                        // trailing separator for the TrimEnd below to strip.
                        locMessage += singleLocMessage + "\n";
                    }
                }
            }

            // TrimEnd removes every trailing newline, not only the separator. A localized text
            // that itself ends in newlines loses them too when it is last in the list.
            locMessage = locMessage.TrimEnd('\n');

            return locMessage;
        }
    }
}
