namespace Talsalia.Model
{
    /// <summary>
    /// Services a search can require of a lot. The values are the server's service ids, the same
    /// as Service.Dto.LotService.
    /// </summary>
    public enum SearchServiceType
    {
        ElectricChargerRequired = 1
    }
}
