using System.Collections.Generic;

namespace Talsalia.Helpers
{
    /// <summary>
    /// The countries whose plates the app accepts. The key is the country's ISO code, which names
    /// the country in Resource.CountryCodes; the value is the international code of its plates, which
    /// the app stores as a car's country (e.g. "H" for Hungary).
    /// </summary>
    public static class LicensePlateCodes
    {
        public static IDictionary<string, string> Codes { get; } = new Dictionary<string, string>
        {
            { "AL", "AL" },
            { "AD", "AND" },
            { "AT", "A" },
            { "BY", "BY" },
            { "BE", "B" },
            { "BA", "BIH" },
            { "BG", "BG" },
            { "HR", "HR" },
            { "CY", "CY" },
            { "CZ", "CZ" },
            { "DK", "DK" },
            { "EE", "EST" },
            { "FI", "FIN" },
            { "FR", "F" },
            { "DE", "D" },
            { "GR", "GR" },
            { "HU", "H" },
            { "IS", "IS" },
            { "IE", "IRL" },
            { "IT", "I" },
            { "LV", "LV" },
            { "LI", "FL" },
            { "LT", "LT" },
            { "LU", "L" },
            { "MT", "M" },
            { "MD", "MD" },
            { "MC", "MC" },
            { "ME", "MNE" },
            { "NL", "NL" },
            { "MK", "NMK" },
            { "NO", "N" },
            { "PL", "PL" },
            { "PT", "P" },
            { "RO", "RO" },
            { "RU", "RUS" },
            { "SM", "RSM" },
            { "RS", "SRB" },
            { "SK", "SK" },
            { "SI", "SLO" },
            { "ES", "E" },
            { "SE", "S" },
            { "CH", "CH" },
            { "TR", "TR" },
            { "UA", "UA" },
            { "GB", "UK" },
            { "VA", "V" }
        };
    }
}
