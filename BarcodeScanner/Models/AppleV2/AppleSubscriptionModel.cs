/*
 * Shapes of the App Store Server API subscription-status reply. It lists subscription groups, and
 * each group lists its last transactions, which hold signed transaction and renewal info as
 * strings. SignedRenewalInfo holds the decoded renewal fields, and its dates are long values in
 * milliseconds since the Unix epoch.
 */
using System.Collections.Generic;

namespace BarcodeScanner.Models.AppleV2;

public class AppleSubscription
{
    public string Environment { get; set; }
    public string BundleId { get; set; }
    public List<SubscriptionGroupIdentifierItem> Data { get; set; }
}

public class SubscriptionGroupIdentifierItem
{
    public string SubscriptionGroupIdentifier { get; set; }
    public List<LastTransactionsItem> LastTransactions { get; set; }
}

public class LastTransactionsItem
{
    public string OriginalTransactionId { get; set; }
    public int Status { get; set; }
    /// <summary>
    /// A signed JWS string that must be decoded before fields like those in SignedRenewalInfo can
    /// be read.
    /// </summary>
    public string SignedTransactionInfo { get; set; }
    public string SignedRenewalInfo { get; set; }
}

public class SignedRenewalInfo
{
    public int ExpirationIntent { get; set; }
    public string OriginalTransactionId { get; set; }
    public string AutoRenewProductId { get; set; }
    public string ProductId { get; set; }
    public int AutoRenewStatus { get; set; }
    public bool IsInBillingRetryPeriod { get; set; }
    /// <summary>
    /// Stored as a long, so millisecond epoch values fit without overflow.
    /// </summary>
    public long SignedDate { get; set; }
    public string Environment { get; set; }
    public long RecentSubscriptionStartDate { get; set; }
    public long RenewalDate { get; set; }
}
