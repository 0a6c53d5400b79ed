/*
 * Save reply carrying one integer Id alongside the inherited Code and Message.
 */
namespace BarcodeScanner.Models.Response;
public class BarcodeHeaderSetRes : HttpResult2
{
    public int Id { get; set; }
}
