/*
 * Update reply carrying an integer ResultCount with the inherited Code and Message.
 */
namespace BarcodeScanner.Models.Response;

public class MembersPutRes : HttpResult2
{
    public int ResultCount { get; set; }
}
