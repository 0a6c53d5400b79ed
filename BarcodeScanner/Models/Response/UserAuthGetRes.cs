/*
 * Wraps one UserAuth record, which stays null unless the reply includes it.
 */
namespace BarcodeScanner.Models.Response;

public class UserAuthGetRes : HttpResult2
{
    public UserAuth UserAuth { get; set; }
}
