/*
 * String helpers that accept null and return null instead of throwing.
 */
using System.Text.RegularExpressions;

namespace Talsalia.Helpers
{
    /// <summary>
    /// Useful extensions for strings
    /// </summary>
    public static class StringExtensions
    {
        public static string TrimIfNotNull(this string value)
        {
            if(value != null){
                return value.Trim();
            }

            return null;
        }

        public static string RemoveInvalidChars(this string value)
        {
            if (value != null)
            {
                // Removes every character that is not a Unicode letter or digit, spaces included;
                // for example, "AB-123 c" becomes "AB123c".
                value = Regex.Replace(value, @"[^\p{L}\p{N}]", "");
                return value.Trim();
            }

            return null;
        }
    }
}
