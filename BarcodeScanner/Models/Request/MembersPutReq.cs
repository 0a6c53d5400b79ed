/*
 * Sends one Status string together with a member list that starts empty.
 */
using System.Collections.Generic;

namespace BarcodeScanner.Models.Request;

public class MembersPutReq
{
    public string Status { get; set; }

    public List<Member> Members { get; set; } = new List<Member>();
}
