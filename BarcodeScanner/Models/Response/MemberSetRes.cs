/*
 * Has the same capacity and subscription fields as MemberGetRes, but returns the saved member's
 * integer Id instead of the Member object.
 */
namespace BarcodeScanner.Models.Response;

public class MemberSetRes : HttpResult2
{
    public int Id { get; set; }
    public int MemberMaxConnection { get; set; }
    public int TotalMember { get; set; }
    public string SubExpirationDate { get; set; }
    public string NowDate { get; set; }
    public bool IsPayTeam { get; set; }
    public string SkuId { get; set; }
}
