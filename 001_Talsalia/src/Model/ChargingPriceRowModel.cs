namespace Talsalia.Model
{
    /// <summary>
    /// One price of a charger, e.g. the energy price per kWh or the service fee.
    /// </summary>
    public class ChargingPriceRowModel
    {
        public string Title { get; set; }
        public float GrossAmount { get; set; }
        public string Unit { get; set; }
    }
}
