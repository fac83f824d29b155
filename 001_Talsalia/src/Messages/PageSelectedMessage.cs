/*
 * Page name as a string plus a Code; the constants give the map page's base name and its on-street
 * and off-street variants.
 */
namespace Talsalia.Messages
{
    public class PageSelectedMessage
    {
        public const string SEARCH_ON_MAP = "SearchOnMapPage";
        public const string SEARCH_ON_MAP_ON_STREET = "SearchOnMapPage_on_street";
        public const string SEARCH_ON_MAP_OFF_STREET = "SearchOnMapPage_off_street";

        public string SelectedPageName { get; set; }

        public string Code { get; set; }
    }
}
