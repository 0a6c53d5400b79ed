/*
 * Reply holding a Member list alongside the inherited Code and Message.
 */
using System.Collections.Generic;

namespace BarcodeScanner.Models.Response;

public class MembersGetRes : HttpResult2
{
    public List<Member> Members { get; set; }
}
