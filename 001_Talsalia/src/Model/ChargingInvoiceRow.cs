namespace Talsalia.Model
{
    /// <summary>
    /// One item of a finished charging's bill.
    /// </summary>
    public class ChargingInvoiceRow
    {
        public long InvoiceRowId { get; set; }
        public string Title { get; set; }
        public float GrossAmount { get; set; }
    }
}
