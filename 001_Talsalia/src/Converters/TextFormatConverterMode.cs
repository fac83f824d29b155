/*
 * Lists the text-casing styles a converter can be told to apply.
 */
namespace Talsalia.Converters
{
    public enum TextFormatConverterMode
    {
        PascalCase,
        UpperCase,
        LowerCase,
        FirstCharUpper
    }
}
