/*
 * Adds the server's NowTime, as a string, to the inherited Code and Message.
 */
namespace BarcodeScanner.Models.Response;
public class AwakeRes : HttpResult2
{
    public string NowTime { get; set; }
}
