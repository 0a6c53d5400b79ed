/*
 * Save reply adding nothing beyond the inherited Code and Message fields.
 */
namespace BarcodeScanner.Models.Response;
public class TeamAdminSetRes : HttpResult2
{
}
