namespace Talsalia.Model
{
    /// <summary>
    /// A language the app offers: its two-letter code ("en", "hu") and its shown name.
    /// </summary>
    public class LanguageItemModel
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public LanguageItemModel(string code, string name)
        {
            Code = code;
            Name = name;
        }
    }
}
