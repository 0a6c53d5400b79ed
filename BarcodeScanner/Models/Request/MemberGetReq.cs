/*
 * Looks up one member by Team and Uuid, with an IsTeamAdmin flag.
 */
namespace BarcodeScanner.Models.Request;
public class MemberGetReq
{
    public string Team { get; set; }
    public string Uuid { get; set; }
    public bool IsTeamAdmin { get; set; }
}
