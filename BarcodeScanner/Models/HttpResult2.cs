/*
 * Base for server replies: a string Code, defaulting to "00", and a Message, defaulting to empty.
 */
namespace BarcodeScanner.Models;

public class HttpResult2
{
    public string Code { get; set; } = "00";
    public string Message { get; set; } = string.Empty;
}
