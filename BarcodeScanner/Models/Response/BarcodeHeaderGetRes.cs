/*
 * Returns list headers. IsTeamMemberSeparation stays "N" when the reply omits it.
 */
using System.Collections.Generic;

namespace BarcodeScanner.Models.Response;
public class BarcodeHeaderGetRes : HttpResult2
{
    public List<BarcodeHeaderModel> BarcodeHeaders { get; set; }
    public string IsTeamMemberSeparation { get; set; } = "N";

}
