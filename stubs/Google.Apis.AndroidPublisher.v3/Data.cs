// Stand-in for Google.Apis.AndroidPublisher.v3.Data: the subscription purchase (v2) that a receipt check returns.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Google.Apis.AndroidPublisher.v3.Data
{
    public class SubscriptionPurchaseV2
    {
        public string SubscriptionState { get; set; }

        public string AcknowledgementState { get; set; }

        public IList<SubscriptionPurchaseLineItem> LineItems { get; set; }
    }

    public class SubscriptionPurchaseLineItem
    {
        public string ProductId { get; set; }

        /// <summary>RFC 3339 text as the API sends it.</summary>
        public string ExpiryTimeRaw { get; set; }

        public DateTimeOffset? ExpiryTimeDateTimeOffset
        {
            get
            {
                return DateTimeOffset.TryParse(ExpiryTimeRaw, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value) ? value : (DateTimeOffset?)null;
            }
        }
    }
}
