namespace Talsalia.Model
{
    /// <summary>
    /// A country of registration: its plate code (e.g. "H") and its name.
    /// </summary>
    public class LicensePlateCountryItemModel
    {
        public string LicensePlateCode { get; set; }
        public string CountryName { get; set; }

        public LicensePlateCountryItemModel(string licensePlateCode, string countryName)
        {
            LicensePlateCode = licensePlateCode;
            CountryName = countryName;
        }
    }
}
