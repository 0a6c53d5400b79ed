/*
 * Saves one Member under a team, together with an IsTeamAdmin flag.
 */
namespace BarcodeScanner.Models.Request;
public class MemberSetReq
{
    public string Team { get; set; }
    public Member Member { get; set; }
    public bool IsTeamAdmin { get; set; }
}
