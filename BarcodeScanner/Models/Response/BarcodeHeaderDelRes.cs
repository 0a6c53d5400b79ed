/*
 * Delete reply that adds nothing beyond the inherited Code and Message.
 */
namespace BarcodeScanner.Models.Response;
public class BarcodeHeaderDelRes : HttpResult2
{
}
