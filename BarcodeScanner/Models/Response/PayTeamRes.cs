/*
 * Reply with nothing beyond the inherited Code and Message fields.
 */
namespace BarcodeScanner.Models.Response;
public class PayTeamRes : HttpResult2
{
}
