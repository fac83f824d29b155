using System.Linq;
using System.Text.RegularExpressions;

namespace Talsalia.Helpers
{
    /// <summary>
    /// Format checks for what the user types before it is sent to the server.
    /// </summary>
    public static class ValidatorHelper
    {
        /// <summary>
        /// One "@" with a name before it and a dotted domain after it, with no spaces.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            return Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");
        }

        /// <summary>
        /// An optional leading "+", then 7 to 15 digits, which may be grouped with spaces,
        /// dashes, slashes or parentheses, e.g. "+36 30 123 4567".
        /// </summary>
        public static bool IsValidPhoneNumber(string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                return false;
            }

            var number = phoneNumber.Trim();
            if (number.StartsWith("+"))
            {
                number = number.Substring(1);
            }

            int digits = number.Count(char.IsDigit);
            return digits >= 7 && digits <= 15 && number.All(c => char.IsDigit(c) || " -/()".IndexOf(c) >= 0);
        }
    }
}
