/*
 * Reply for one Member plus team capacity and subscription data: the member limit, current total,
 * expiry and server dates as strings, a paid flag and a SkuId.
 */
namespace BarcodeScanner.Models.Response;

public class MemberGetRes : HttpResult2
{
    public Member Member { get; set; }

    public int MemberMaxConnection { get; set; }
    public int TotalMember { get; set; }
    public string SubExpirationDate { get; set; }
    public string NowDate { get; set; }
    public bool IsPayTeam { get; set; }
    public string SkuId { get; set; }
}
