/*
 * Team account record sent to and read from the server. It holds the team name, access key, admin
 * credentials, member limit and store subscription details. MODE and OldAdminPassword start as
 * empty strings rather than null, so they serialize as "" unless set.
 */
namespace BarcodeScanner.Models;

public class TeamInfo
{
    public string Team { get; set; }
    public string AccessKey { get; set; }
    public string AdminPassword { get; set; }
    public string AdminEmail { get; set; }
    public string UserName { get; set; }
    public int MemberMaxConnection { get; set; }
    public string OrderId { get; set; }
    public string Platform { get; set; }
    public string SkuId { get; set; }
    public string SubExpirationDate { get; set; }
    public string SubscriptionState { get; set; }
    public string PurchaseToken { get; set; }
    public string NowDate { get; set; }
    public string IsTeamMemberSeparation { get; set; }
    public string MODE { get; set; } = "";
    public string OldAdminPassword { get; set; } = "";
}
