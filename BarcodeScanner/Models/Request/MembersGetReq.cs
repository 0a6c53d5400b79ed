/*
 * Asks for the members of the named team.
 */
namespace BarcodeScanner.Models.Request;
public class MembersGetReq
{
    public string Team { get; set; }
}
