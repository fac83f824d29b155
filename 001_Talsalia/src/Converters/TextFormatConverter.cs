using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Talsalia.Converters
{
    /// <summary>
    /// Changes the casing of the value's text as Mode says; null stays null. PascalCase starts each
    /// word with a capital and lowers the rest ("PARKING lot" gives "Parking Lot"); FirstCharUpper
    /// capitalises only the first character and leaves the rest as it is.
    /// </summary>
    public class TextFormatConverter : IValueConverter
    {
        public TextFormatConverterMode Mode { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString();
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            switch (Mode)
            {
                case TextFormatConverterMode.UpperCase:
                    return text.ToUpper(culture);
                case TextFormatConverterMode.LowerCase:
                    return text.ToLower(culture);
                case TextFormatConverterMode.FirstCharUpper:
                    return char.ToUpper(text[0], culture) + text.Substring(1);
                default:
                    return string.Join(" ", text.Split(' ').Select(w => w.Length == 0 ? w : char.ToUpper(w[0], culture) + w.Substring(1).ToLower(culture)));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
