/*
 * One device registered as a team member, as the server stores it. IsUse is "Y" or "N" and all
 * dates are strings.
 */
namespace BarcodeScanner.Models;

public class Member
{
    public string Uuid { get; set; }
    public string UserName { get; set; }
    public string IsUse { get; set; }
    public string Device { get; set; }
    public string Manufacturer { get; set; }
    public string DeviceName { get; set; }
    public string OSVersion { get; set; }
    public string AppVersion { get; set; }
    public string Region { get; set; }
    public string CreatedDate { get; set; }
    public string ModifiedDate { get; set; }
}
