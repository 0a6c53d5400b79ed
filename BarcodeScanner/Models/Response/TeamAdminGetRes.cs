/*
 * Reply with the team's TeamInfo record and a flag for a paid team.
 */
namespace BarcodeScanner.Models.Response;
public class TeamAdminGetRes : HttpResult2
{
    public TeamInfo TeamInfoAdmin { get; set; }
    public bool IsPayTeam { get; set; }
}
