/*
 * Looks up a UserAuth record by its OrderId.
 */
namespace BarcodeScanner.Models.Request;
public class UserAuthGetReq
{
    public string OrderId { get; set; }
}
