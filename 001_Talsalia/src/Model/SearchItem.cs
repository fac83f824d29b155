using Xamarin.Forms.Maps;

namespace Talsalia.Model
{
    /// <summary>
    /// One result of the map's search box: an address or lot used before, or a Google result.
    /// </summary>
    public class SearchItem
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string IconFileName { get; set; }
        public string ImageUrl { get; set; }
        public Position Location { get; set; }
        public string PlaceId { get; set; }
        public SearchItemTypeEnum Type { get; set; }
    }
}
