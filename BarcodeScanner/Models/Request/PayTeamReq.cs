/*
 * Wraps the TeamInfo record sent for a paid team.
 */
namespace BarcodeScanner.Models.Request;
public class PayTeamReq
{
    public TeamInfo PayTeamInfo { get; set; }
}
