/*
 * Receipt-check request body. JsonProperty maps two fields to hyphenated keys, and
 * exclude_old_transactions is true unless cleared.
 */
using Newtonsoft.Json;

namespace BarcodeScanner.Models.VerifyReceipt;

public class RequestBody
{
    [JsonProperty("receipt-data")]
    public string receipt_data { get; set; }

    public string password { get; set; }

    [JsonProperty("exclude-old-transactions")]
    public bool exclude_old_transactions { get; set; } = true;
}
