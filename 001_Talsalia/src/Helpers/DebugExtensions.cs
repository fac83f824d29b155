/*
 * Serializes any value to indented JSON for debugging output, returning the text "null" for null.
 */
using Newtonsoft.Json;

namespace Talsalia.Helpers {
    public static class DebugExtensions {
        public static string Dump<T>(this T value) {
            if (value == null) {
                return "null";
            }
            return JsonConvert.SerializeObject(
              value: value,
              formatting: Formatting.Indented
            );
        }
    }
}
