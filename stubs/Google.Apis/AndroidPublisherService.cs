// Stand-in for Google's Play Developer API (AndroidPublisherService): the billing service here has no paid subscription, so every purchase token reads as expired.
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.AndroidPublisher.v3.Data;
using Google.Apis.Services;

namespace Google.Apis.Services
{
    public abstract class BaseClientService
    {
        protected BaseClientService(Initializer initializer)
        {
            ApplicationName = initializer.ApplicationName;
        }

        public string ApplicationName { get; }

        public class Initializer
        {
            public string ApplicationName { get; set; }
        }
    }
}

namespace Google.Apis.AndroidPublisher.v3
{
    public class AndroidPublisherService : BaseClientService
    {
        public AndroidPublisherService(Initializer initializer) : base(initializer)
        {
            Purchases = new PurchasesResource();
        }

        public PurchasesResource Purchases { get; }
    }

    public class PurchasesResource
    {
        public Subscriptionsv2Resource Subscriptionsv2 { get; } = new Subscriptionsv2Resource();

        public class Subscriptionsv2Resource
        {
            public GetRequest Get(string packageName, string token) => new GetRequest(packageName, token);

            public class GetRequest
            {
                public GetRequest(string packageName, string token)
                {
                    PackageName = packageName;
                    Token = token;
                }

                public string PackageName { get; }

                public string Token { get; }

                /// <summary>
                /// Every package name and token gets the same expired, acknowledged purchase with
                /// an empty LineItems list, and no request is sent; the real GetRequest asks the
                /// Play Developer API about that token.
                /// </summary>
                public Task<SubscriptionPurchaseV2> ExecuteAsync()
                {
                    return Task.FromResult(new SubscriptionPurchaseV2
                    {
                        SubscriptionState = "SUBSCRIPTION_STATE_EXPIRED",
                        AcknowledgementState = "ACKNOWLEDGEMENT_STATE_ACKNOWLEDGED",
                        LineItems = new List<SubscriptionPurchaseLineItem>(),
                    });
                }
            }
        }
    }
}
