namespace Talsalia.Service.Dto
{
    /// <summary>
    /// Service ids of a parking lot, as in AvailableService.ServiceId (1 is the electric charger
    /// that HasElectricCharger tests).
    /// </summary>
    public enum LotService
    {
        CAR_CHARGING = 1
    }
}
