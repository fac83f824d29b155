/*
 * Converts DateTime values to and from JSON strings in one exact format, which defaults to
 * year-month-day hours:minutes and can be replaced through the constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;

namespace Talsalia.Helpers
{
    public class CustomDateTimeConverter : DateTimeConverterBase
    {
        private readonly string _dateTimeFormat = "yyyy-MM-dd HH:mm";

        public CustomDateTimeConverter()
        {
        }

        public CustomDateTimeConverter(string dateTimeFormat)
            : this()
        {
            // A null, empty or whitespace format keeps the default.
            if (!string.IsNullOrWhiteSpace(dateTimeFormat))
            {
                _dateTimeFormat = dateTimeFormat;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
            {
                return null;
            }

            var value = reader.Value.ToString();
            // Parsing is exact and culture-invariant, so a value with seconds or other separators
            // yields null instead of throwing.
            if (DateTime.TryParseExact(value, _dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is cast to DateTime, so anything else throws InvalidCastException.
            writer.WriteValue(((DateTime)value).ToString(_dateTimeFormat, CultureInfo.InvariantCulture));
        }
    }
}
