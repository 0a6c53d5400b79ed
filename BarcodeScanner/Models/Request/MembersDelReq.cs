/*
 * Lists members to delete. The list starts empty, so callers can add to it directly.
 */
using System.Collections.Generic;

namespace BarcodeScanner.Models.Request;

public class MembersDelReq
{
    public List<Member> Members { get; set; } = new List<Member>();
}
