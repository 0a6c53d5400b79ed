/*
 * Filters for fetching headers: team, user, an admin flag, and a date range passed as strings.
 */
namespace BarcodeScanner.Models.Request;
public class BarcodeHeaderGetReq
{
    public string Team { get; set; }
    public string User { get; set; }

    public bool IsTeamAdmin { get; set; }

    public string DateFrom { get; set; }

    public string DateTo { get; set; }
}
