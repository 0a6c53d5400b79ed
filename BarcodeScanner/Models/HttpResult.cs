/*
 * Reply of the user validation call: a string Code, "00" on success, a Message, and the WaitTime
 * the server asks for when the check fails.
 */
namespace BarcodeScanner.Models;

public class HttpResult
{
    public string Code { get; set; } = "00";
    public string Message { get; set; } = string.Empty;
    public int WaitTime { get; set; }
}
