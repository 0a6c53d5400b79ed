/*
 * Keeps the app's stored paid status in step with the store and the cloud backend. SyncStatus is
 * the single entry point: it reads the store's subscription purchases, lets SingleSubs and
 * TeamSubs turn the newest purchase into Settings flags and expiry dates, and for a team admin
 * pushes the team's payment and this device's member record. It then confirms team membership and
 * the team's paid status with the backend. Every step reads and writes the shared static Settings,
 * so later steps depend on values that earlier steps just stored. The static isStart flag keeps
 * two syncs from overlapping.
 */
using Plugin.InAppBilling;
using Xamarin.Forms;
using System.Diagnostics;
using Newtonsoft.Json;
using System;
using Google.Apis.AndroidPublisher.v3.Data;
using BarcodeScanner.Interfaces;
using System.Collections.Generic;
using System.Linq;
using BarcodeScanner.Helpers;
using Xamarin.Essentials;
using System.Threading;
using System.Threading.Tasks;
using BarcodeScanner.Models;
using BarcodeScanner.Models.Request;
using BarcodeScanner.Models.Response;

namespace BarcodeScanner.Services
{
    /// <summary>
    /// 가끔 인앱 결제 오유로 인하여 활성화 상태가 안되는 경우, 앱시작 또는 네트워크상태 변화시에 복구
    /// </summary>
    public class SyncSubsStatusService
    {
        /// <summary>
        /// The only instance; the private constructor below means callers must reach it through
        /// GetInstance.
        /// </summary>
        private static readonly SyncSubsStatusService instance = new SyncSubsStatusService();

        /// <summary>
        /// Set while SyncStatus runs, so a second call made in the meantime returns at once without
        /// doing any work.
        /// </summary>
        private static bool isStart;

        /// <summary>
        /// Its token is passed to every backend call in this class, so all of them share one
        /// cancellation source.
        /// </summary>
        private static CancellationTokenSource _source = new System.Threading.CancellationTokenSource();

        private SyncSubsStatusService()
        {

        }

        /// <summary>
        /// Returns the same object on every call.
        /// </summary>
        public static SyncSubsStatusService GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Runs only when the device reports internet access; with no network it does nothing but
        /// the billing disconnect in finally. The store steps run only if the billing connection
        /// succeeds and returns a purchase list, while CheckTeam and CheckPayTeamInfo run whenever
        /// there is internet, even if billing failed.
        /// </summary>
        public async Task SyncStatus()
        {
            // Re-entry guard: the check and the set are separate statements, so they only stop a
            // call that starts after this one has set the flag.
            if (isStart)
                return;

            isStart = true;

            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // check purchases
                    var billing = CrossInAppBilling.Current;
                    // Store reads below depend on this connection; the finally block always
                    // disconnects it, whatever path is taken.
                    var connected = await billing.ConnectAsync(true);
                    if (connected == true)
                    {

                        //check purchases
                        var subs = await billing.GetPurchasesAsync(ItemType.Subscription);

                        // The personal plan is always evaluated first; the team plan is checked
                        // only for a team admin in team mode.
                        if (subs != null)
                        {
                            await SingleSubs(subs);

                            // TeamSubs must run before the lookup below, because it stores
                            // OrderIdTeam and HasPurchasedSubTeam, and the lookup reads both.
                            if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamAdmin)
                            {
                                await TeamSubs(subs);

                                if (Settings.HasPurchasedSubTeam)
                                {
                                    // Asks the backend who owns the stored team order id, so the
                                    // purchase on this store account is only pushed to the team it
                                    // belongs to.
                                    UserAuthGetReq userAuthGetRequest = new UserAuthGetReq();
                                    userAuthGetRequest.OrderId = Settings.OrderIdTeam;

                                    UserAuthGetRes userAuthGetResult = await AzureFunctionService.Instance.GetUserAuth(userAuthGetRequest, _source.Token);

                                    if (userAuthGetResult != null && userAuthGetResult.UserAuth != null)
                                    {
                                        // If the order belongs to another team, nothing is sent
                                        // and the team's payment record is left as it is.
                                        if (userAuthGetResult.UserAuth.Team == Settings.Team)
                                        {
                                            // Team flags are checked again after the awaits above,
                                            // before the admin-only writes are made.
                                            if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamAdmin)
                                            {
                                                // SetPayTeam runs before SetMember; if it throws,
                                                // the catch below skips SetMember, CheckTeam and
                                                // CheckPayTeamInfo.
                                                await SetPayTeam();

                                                await SetMember();
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }

                    // Runs after the store steps and before CheckPayTeamInfo. If CheckTeam clears
                    // the team flags, CheckPayTeamInfo then sees them off and sets IsPayTeam to
                    // false.
                    await CheckTeam();

                    await CheckPayTeamInfo();

                }

            }
            catch (Exception ex)
            {
                // Any exception in the steps above ends the sync here; only its message is written
                // out.
                await Console.Out.WriteLineAsync(ex.Message);
            }
            finally
            {
                // Runs on every path, including the no-network path where ConnectAsync was never
                // called.
                var billing = CrossInAppBilling.Current;
                await billing.DisconnectAsync();

                // Cleared last, so a new sync can only start once the billing disconnect has
                // finished.
                isStart = false;
            }
        }

        /// <summary>
        /// Works out HasPurchasedSub, OrderId, PurchaseToken, PaymentSkuId, Receipt and
        /// SubExpirationDate from the newest purchase. Android receipts come from
        /// IVerifyReceiptService and other platforms go through the backend's Apple lookup.
        /// Exceptions are logged and swallowed, so SyncStatus carries on to the team steps.
        /// </summary>
        private async Task SingleSubs(IEnumerable<InAppBillingPurchase> subs)
        {
            try
            {

                // Every expiry date below is compared with this one value, taken once at the
                // start.
                DateTime nowDateTimeUtc = TimerServerUtcSync.GetNetworkTime();  // 현재시간

                // The product id only decides whether to go on; a list without it sets
                // HasPurchasedSub to false and leaves the other personal settings unchanged.
                if (subs != null && subs.Any(p => p.ProductId == "premium1"))
                {
                    // Sorts every purchase newest first by transaction time, and index 0 is used
                    // as the subscription to verify.
                    List<InAppBillingPurchase> subsFilterList = subs.OrderByDescending(i => i.TransactionDateUtc).ToList();
                    if (subsFilterList != null && !subsFilterList.Any())
                    {
                        Settings.HasPurchasedSub = false;
                        return;
                    }

                    InAppBillingPurchase recentSub = subsFilterList[0];
                    if (recentSub != null)
                    {
                        // These three are stored before any verification, so they hold the newest
                        // purchase's values even when it later turns out not to be paid.
                        Settings.OrderId = recentSub.Id;
                        Settings.PurchaseToken = recentSub.PurchaseToken;
                        Settings.PaymentSkuId = recentSub.ProductId;

                        // Every platform other than Android takes the Apple receipt path in the
                        // else branch.
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            // Purchases in any other state set HasPurchasedSub to false without
                            // asking for a receipt; a null token is sent as an empty string.
                            if (recentSub.State == PurchaseState.Purchased || recentSub.State == PurchaseState.Restored)
                            {
                                var receipt = await DependencyService.Get<IVerifyReceiptService>().
                                    GetReceipt("com.lanredor.BarcodeScanner", recentSub.PurchaseToken ?? string.Empty);


                                if (receipt != null)
                                {
                                    // The whole receipt is stored as JSON, even when the checks
                                    // below then find it not paid.
                                    Settings.Receipt = JsonConvert.SerializeObject(receipt);  // 사용자가 구독취소한 경우도 확인하기 위하여(SubscriptionState : SUBSCRIPTION_STATE_CANCELED)

                                    // pending
                                    if (receipt.AcknowledgementState == "ACKNOWLEDGEMENT_STATE_PENDING")
                                    {
                                        // Finalizing is attempted, and a failure is only logged.
                                        // The receipt object is not fetched again, so on this pass
                                        // a pending receipt still fails the acknowledged check
                                        // below and sets HasPurchasedSub to false.
                                        try
                                        {
                                            var billing = CrossInAppBilling.Current;
                                            await billing.FinalizePurchaseAsync(recentSub.TransactionIdentifier);
                                        }
                                        catch (Exception ex)
                                        {
                                            Debug.WriteLine($"error is happening... : {ex.Message}");
                                        }
                                    }

                                    // Only an acknowledged receipt can grant access; every other
                                    // acknowledgement state ends in false.
                                    if (receipt.AcknowledgementState == "ACKNOWLEDGEMENT_STATE_ACKNOWLEDGED")
                                    {
                                        // A canceled subscription is still accepted here, so
                                        // access lasts until the expiry date below runs out rather
                                        // than ending when the user cancels.
                                        if (receipt.SubscriptionState == "SUBSCRIPTION_STATE_ACTIVE" ||
                                            receipt.SubscriptionState == "SUBSCRIPTION_STATE_CANCELED" ||
                                            receipt.SubscriptionState == "SUBSCRIPTION_STATE_IN_GRACE_PERIOD")
                                        {
                                            if (receipt.LineItems != null && receipt.LineItems.Count > 0)
                                            {
                                                // Keeps only line items for the product that was
                                                // bought, with the latest expiry first, so index 0
                                                // is the furthest expiry date.
                                                List<SubscriptionPurchaseLineItem> lineItemist =
                                                    receipt.LineItems.Where(p => p.ProductId == recentSub.ProductId).OrderByDescending(i => i.ExpiryTimeDateTimeOffset).ToList();

                                                if (lineItemist != null && lineItemist.Any())
                                                {
                                                    // The raw expiry value is parsed as a date and
                                                    // converted from local time to UTC before it is
                                                    // compared with the network time.
                                                    DateTime tempSubExpDate = Convert.ToDateTime(lineItemist[0].ExpiryTimeRaw).ToUniversalTime();
                                                    // Grants five days of grace past the store expiry.
                                                    // An expiry three days before now still gives true,
                                                    // while one six days before now gives false.
                                                    tempSubExpDate = tempSubExpDate.AddDays(5);

                                                    Settings.OrderId = recentSub.Id;
                                                    Settings.SubExpirationDate = tempSubExpDate;

                                                    // A strict comparison, so an extended expiry exactly
                                                    // equal to now counts as expired.
                                                    if (tempSubExpDate > nowDateTimeUtc)
                                                    {
                                                        Settings.HasPurchasedSub = true;
                                                    }
                                                    else
                                                    {
                                                        Settings.HasPurchasedSub = false;
                                                    }

                                                }
                                                else
                                                    Settings.HasPurchasedSub = false;

                                            }
                                            else
                                                Settings.HasPurchasedSub = false;
                                        }
                                        else
                                            Settings.HasPurchasedSub = false;
                                    }
                                    else
                                        Settings.HasPurchasedSub = false;

                                }
                                else
                                    Settings.HasPurchasedSub = false;
                            }
                            else
                                Settings.HasPurchasedSub = false;
                        }
                        else
                        {
                            // The Apple path verifies the purchase by its transaction id through
                            // the backend, not with a local receipt.
                            if (recentSub.State == PurchaseState.Purchased || recentSub.State == PurchaseState.Restored)
                            {
                                AppleReceiptGetReq subscriptionsGetRequest = new AppleReceiptGetReq();
                                subscriptionsGetRequest.TransactionId = recentSub.Id;

                                AppleReceiptGetRes subscriptionsGetResult = await AzureFunctionService.Instance.AppleGetSubscriptions(subscriptionsGetRequest, _source.Token);
                                // Only code "00" updates anything. Any other code, with a non-null
                                // result, leaves HasPurchasedSub and the expiry as they were. A
                                // null result throws and is caught below.
                                if (subscriptionsGetResult.Code == "00")  // success
                                {
                                    // ExpiresDate is read as milliseconds since the Unix epoch in
                                    // UTC, and the same five-day grace period as on Android is
                                    // then added.
                                    DateTime tempSubExpDate = DateTimeOffset.FromUnixTimeMilliseconds(subscriptionsGetResult.TransactionInfo.ExpiresDate).UtcDateTime;
                                    tempSubExpDate = tempSubExpDate.AddDays(5);

                                    Settings.OrderId = recentSub.Id;
                                    Settings.OriginalTransactionId = subscriptionsGetResult.TransactionInfo.OriginalTransactionId;
                                    Settings.SubExpirationDate = tempSubExpDate;
                                    // https://developer.apple.com/documentation/appstoreserverapi/status
                                    if (subscriptionsGetResult.Status == 1 || subscriptionsGetResult.Status == 3 || subscriptionsGetResult.Status == 4) // 활성화 상태, 이의 제기 또는 회색 상태, 구독이 회색 상태
                                    {
                                        // A date that has not passed is still not enough on its
                                        // own: the status must also be 1, 3 or 4, otherwise the
                                        // result is false.
                                        if (tempSubExpDate > nowDateTimeUtc)
                                        {
                                            Settings.HasPurchasedSub = true;
                                        }
                                        else
                                        {
                                            Settings.HasPurchasedSub = false;
                                        }
                                    }
                                    else
                                    {
                                        Settings.HasPurchasedSub = false;
                                    }

                                    // This return skips nothing here, since the method would end
                                    // next anyway.
                                    return;
                                }
                            }
                            else
                                Settings.HasPurchasedSub = false;
                        }

                    }
                    else
                    {
                        // Only reachable when the newest purchase is null; it also clears the
                        // stored order id and token.
                        Settings.HasPurchasedSub = false;
                        Settings.OrderId = string.Empty;
                        Settings.PurchaseToken = string.Empty;
                    }

                }
                else
                {
                    Settings.HasPurchasedSub = false;
                    return;
                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine($"error is happening... : {ex.Message}");
            }
        }

        /// <summary>
        /// Does the same as SingleSubs for the team products, writing the Team versions of the
        /// settings. It is called only for a team admin in team mode. Like SingleSubs, it logs and
        /// swallows its own exceptions.
        /// </summary>
        private async Task TeamSubs(IEnumerable<InAppBillingPurchase> subs)
        {
            try
            {

                DateTime nowDateTimeUtc = TimerServerUtcSync.GetNetworkTime();  // 현재시간

                // Any one of the four team product ids lets the check go on. Without them
                // HasPurchasedSubTeam becomes false, and OrderIdTeam keeps its old value for the
                // user lookup in SyncStatus.
                if (subs != null && subs.Any(p => p.ProductId == "team5" || p.ProductId == "team10" || p.ProductId == "team20" || p.ProductId == "team30"))
                {
                    List<InAppBillingPurchase> subsFilterList = subs.OrderByDescending(i => i.TransactionDateUtc).ToList();
                    if (subsFilterList != null && !subsFilterList.Any())
                    {
                        Settings.HasPurchasedSubTeam = false;
                        return;
                    }

                    InAppBillingPurchase recentSub = subsFilterList[0];
                    if (recentSub != null)
                    {
                        // These are stored before verification. SetPayTeam later sends them to the
                        // backend, together with SubExpirationDateTeam.
                        Settings.OrderIdTeam = recentSub.Id;
                        Settings.PurchaseTokenTeam = recentSub.PurchaseToken;
                        Settings.PaymentSkuIdTeam = recentSub.ProductId;

                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            if (recentSub.State == PurchaseState.Purchased || recentSub.State == PurchaseState.Restored)
                            {
                                var receipt = await DependencyService.Get<IVerifyReceiptService>().
                                    GetReceipt("com.lanredor.BarcodeScanner", recentSub.PurchaseToken ?? string.Empty);


                                if (receipt != null)
                                {
                                    // Stored in ReceiptTeam, separate from the personal receipt,
                                    // so the two plans never overwrite each other's receipt.
                                    Settings.ReceiptTeam = JsonConvert.SerializeObject(receipt);  // 사용자가 구독취소한 경우도 확인하기 위하여(SubscriptionState : SUBSCRIPTION_STATE_CANCELED)

                                    // pending
                                    if (receipt.AcknowledgementState == "ACKNOWLEDGEMENT_STATE_PENDING")
                                    {
                                        try
                                        {
                                            var billing = CrossInAppBilling.Current;
                                            await billing.FinalizePurchaseAsync(recentSub.TransactionIdentifier);
                                        }
                                        catch (Exception ex)
                                        {
                                            Debug.WriteLine($"error is happening... : {ex.Message}");
                                        }
                                    }

                                    if (receipt.AcknowledgementState == "ACKNOWLEDGEMENT_STATE_ACKNOWLEDGED")
                                    {
                                        if (receipt.SubscriptionState == "SUBSCRIPTION_STATE_ACTIVE" ||
                                            receipt.SubscriptionState == "SUBSCRIPTION_STATE_CANCELED" ||
                                            receipt.SubscriptionState == "SUBSCRIPTION_STATE_IN_GRACE_PERIOD")
                                        {
                                            if (receipt.LineItems != null && receipt.LineItems.Count > 0)
                                            {
                                                List<SubscriptionPurchaseLineItem> lineItemist =
                                                    receipt.LineItems.Where(p => p.ProductId == recentSub.ProductId).OrderByDescending(i => i.ExpiryTimeDateTimeOffset).ToList();

                                                if (lineItemist != null && lineItemist.Any())
                                                {
                                                    DateTime tempSubExpDate = Convert.ToDateTime(lineItemist[0].ExpiryTimeRaw).ToUniversalTime();
                                                    // The same five-day grace as the personal plan,
                                                    // stored as SubExpirationDateTeam, which SetPayTeam
                                                    // later formats for the backend.
                                                    tempSubExpDate = tempSubExpDate.AddDays(5);

                                                    Settings.OrderIdTeam = recentSub.Id;
                                                    Settings.SubExpirationDateTeam = tempSubExpDate;

                                                    if (tempSubExpDate > nowDateTimeUtc)
                                                    {
                                                        Settings.HasPurchasedSubTeam = true;
                                                    }
                                                    else
                                                    {
                                                        Settings.HasPurchasedSubTeam = false;
                                                    }

                                                }
                                                else
                                                    Settings.HasPurchasedSubTeam = false;

                                            }
                                            else
                                                Settings.HasPurchasedSubTeam = false;
                                        }
                                        else
                                            Settings.HasPurchasedSubTeam = false;
                                    }
                                    else
                                        Settings.HasPurchasedSubTeam = false;

                                }
                                else
                                    Settings.HasPurchasedSubTeam = false;
                            }
                            else
                                Settings.HasPurchasedSubTeam = false;
                        }
                        else
                        {
                            if (recentSub.State == PurchaseState.Purchased || recentSub.State == PurchaseState.Restored)
                            {
                                AppleReceiptGetReq subscriptionsGetRequest = new AppleReceiptGetReq();
                                subscriptionsGetRequest.TransactionId = recentSub.Id;

                                AppleReceiptGetRes subscriptionsGetResult = await AzureFunctionService.Instance.AppleGetSubscriptions(subscriptionsGetRequest, _source.Token);
                                if (subscriptionsGetResult.Code == "00")  // success
                                {
                                    DateTime tempSubExpDate = DateTimeOffset.FromUnixTimeMilliseconds(subscriptionsGetResult.TransactionInfo.ExpiresDate).UtcDateTime;
                                    tempSubExpDate = tempSubExpDate.AddDays(5);

                                    Settings.OrderIdTeam = recentSub.Id;
                                    Settings.OriginalTransactionIdTeam = subscriptionsGetResult.TransactionInfo.OriginalTransactionId;
                                    Settings.SubExpirationDateTeam = tempSubExpDate;
                                    // https://developer.apple.com/documentation/appstoreserverapi/status
                                    if (subscriptionsGetResult.Status == 1 || subscriptionsGetResult.Status == 3 || subscriptionsGetResult.Status == 4) // 활성화 상태, 이의 제기 또는 회색 상태, 구독이 회색 상태
                                    {
                                        if (tempSubExpDate > nowDateTimeUtc)
                                        {
                                            Settings.HasPurchasedSubTeam = true;
                                        }
                                        else
                                        {
                                            Settings.HasPurchasedSubTeam = false;
                                        }
                                    }
                                    else
                                    {
                                        Settings.HasPurchasedSubTeam = false;
                                    }

                                    // Like the personal path, any backend code other than "00"
                                    // leaves HasPurchasedSubTeam unchanged.
                                    return;
                                }
                            }
                            else
                                Settings.HasPurchasedSubTeam = false;
                        }

                    }
                    else
                    {
                        // Clears the team order id and token only when the newest purchase is
                        // null.
                        Settings.HasPurchasedSubTeam = false;
                        Settings.OrderIdTeam = string.Empty;
                        Settings.PurchaseTokenTeam = string.Empty;
                    }

                }
                else
                {
                    Settings.HasPurchasedSubTeam = false;
                    return;
                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine($"error is happening... : {ex.Message}");
            }
        }

        /// <summary>
        /// Confirms with the backend that the stored team credentials are still valid. An admin is
        /// checked with the admin password and anyone else as a plain user. Code "00" confirms the
        /// flags, "99" leaves them alone, and any other code switches team mode off. Exceptions are
        /// swallowed, so the flags stay as they were.
        /// </summary>
        public async Task CheckTeam()
        {
            try
            {
                // Without both flags nothing is checked and nothing changes.
                if (Settings.IsTeamMode && Settings.IsTeam)
                {
                    if (Settings.IsTeamAdmin)
                    {
                        TeamInfo teamInfo = new TeamInfo();
                        teamInfo.Team = Settings.Team;
                        teamInfo.AccessKey = Settings.AccessKey;
                        teamInfo.UserName = Settings.TeamUserName;
                        teamInfo.AdminPassword = Settings.AdminPassword;

                        TeamAdminGetRes result = await AzureFunctionService.Instance.GetTeamAdmin(teamInfo, _source.Token);
                        // A null result throws, and the empty catch below keeps the current flags.
                        if (result.Code == "00")
                        {
                            Settings.IsTeam = true;
                            Settings.IsTeamAdmin = true;
                            Settings.IsTeamMode = true;
                        }
                        else if (result.Code == "99")
                        {
                        }
                        else
                        {
                            // All three flags are cleared together. After this, CheckPayTeamInfo
                            // and the next SyncStatus skip every team step.
                            Settings.IsTeam = false;
                            Settings.IsTeamAdmin = false;
                            Settings.IsTeamMode = false;
                        }

                    }
                    else
                    {

                        TeamInfo teamInfo = new TeamInfo();
                        teamInfo.Team = Settings.Team;
                        teamInfo.AccessKey = Settings.AccessKey;
                        teamInfo.UserName = Settings.TeamUserName;

                        // The non-admin check sends no admin password and always leaves
                        // IsTeamAdmin false when it succeeds.
                        TeamUserGetRes result = await AzureFunctionService.Instance.GetTeamUser(teamInfo, _source.Token);
                        if (result.Code == "00")
                        {
                            Settings.IsTeam = true;
                            Settings.IsTeamAdmin = false;
                            Settings.IsTeamMode = true;
                        }
                        else if (result.Code == "99")
                        {
                        }
                        else
                        {
                            Settings.IsTeam = false;
                            Settings.IsTeamAdmin = false;
                            Settings.IsTeamMode = false;
                        }
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets IsPayTeam from the backend's member record for this device. Leaving team mode, a
        /// null result or an unknown code sets it false, while "99" or an exception leaves it as it
        /// was.
        /// </summary>
        public async Task CheckPayTeamInfo()
        {
            try
            {
                if (Settings.IsTeamMode && Settings.IsTeam)
                {
                    MemberGetReq memberGetReq = new MemberGetReq();
                    memberGetReq.Team = Settings.Team;
                    memberGetReq.Uuid = Settings.UDID;
                    memberGetReq.IsTeamAdmin = Settings.IsTeamAdmin;

                    // Sends this device's UDID, so the answer is about this device's membership in
                    // the stored team.
                    MemberGetRes result = await AzureFunctionService.Instance.GetMember(memberGetReq, _source.Token);
                    if (result != null)
                    {
                        if (result.Code == "00")
                        {
                            // Code "00" with no member record means this device is not registered,
                            // so the team is treated as unpaid.
                            if (result.Member == null)
                                Settings.IsPayTeam = false;
                            else
                            {
                                // The paid flag is accepted only if the returned member's Uuid
                                // matches this device; a record for another device gives false.
                                if (result.Member.Uuid == Settings.UDID)
                                    Settings.IsPayTeam = result.IsPayTeam;
                                else
                                    Settings.IsPayTeam = false;
                            }
                        }
                        else if (result.Code == "99")
                        {
                            
                        }
                        else
                            Settings.IsPayTeam = false;
                    }
                    else
                        Settings.IsPayTeam = false;
                }
                else
                {
                    Settings.IsPayTeam = false;
                }

            }
            catch (Exception)
            {
                 
            }
        }

        /// <summary>
        /// Sends the team's purchase details, taken from the settings TeamSubs just wrote, as a
        /// "PATCH" request together with the admin's credentials. It has no try/catch, so a failure
        /// here goes up to SyncStatus's catch.
        /// </summary>
        private async Task SetPayTeam()
        {
            PayTeamReq payTeamReq = new PayTeamReq();

            TeamInfo teamInfo = new TeamInfo();
            teamInfo.Team = Settings.Team;
            teamInfo.AccessKey = Settings.AccessKey;
            teamInfo.AdminPassword = Settings.AdminPassword;
            teamInfo.AdminEmail = Settings.AdminEmail;
            teamInfo.UserName = Settings.TeamUserName;

            teamInfo.OrderId = Settings.OrderIdTeam;
            teamInfo.Platform = DeviceInfo.Platform.ToString();
            teamInfo.SkuId = Settings.PaymentSkuIdTeam;
            teamInfo.PurchaseToken = Settings.PurchaseTokenTeam;
            // Formats the expiry as year-month-day with a 24-hour clock, so hours after noon are
            // not written with AM or PM.
            teamInfo.SubExpirationDate = Settings.SubExpirationDateTeam.ToString("yyyy-MM-dd HH:mm:ss");
            teamInfo.SubscriptionState = Settings.SubscriptionStateTeam;
            teamInfo.MODE = "PATCH";
            // The bool is sent as the string "Y" or "N".
            teamInfo.IsTeamMemberSeparation = Settings.IsTeamMemberSeparation ? "Y" : "N";

            payTeamReq.PayTeamInfo = teamInfo;

            await AzureFunctionService.Instance.SetPayTeamInfo(payTeamReq, _source.Token);
        }


        /// <summary>
        /// Registers or refreshes this device as a team member, with its model, maker, name, OS
        /// version, app version and region. It runs after SetPayTeam, in the admin-only branch of
        /// SyncStatus, and like SetPayTeam it does not catch its own exceptions.
        /// </summary>
        private async Task SetMember()
        {
            TeamInfo teamInfo = new TeamInfo();
            teamInfo.Team = Settings.Team;
            teamInfo.AccessKey = Settings.AccessKey;
            teamInfo.UserName = Settings.TeamUserName;

            MemberSetReq memberSetReq = new MemberSetReq();
            memberSetReq.Team = Settings.Team;
            memberSetReq.IsTeamAdmin = Settings.IsTeamAdmin;

            Member member = new Member();
            member.Uuid = Settings.UDID;
            member.UserName = Settings.TeamUserName;
            member.Device = DeviceInfo.Model;
            member.Manufacturer = DeviceInfo.Manufacturer;
            member.DeviceName = DeviceInfo.Name;
            member.OSVersion = DeviceInfo.VersionString;
            member.AppVersion = VersionTracking.CurrentVersion;
            // Region is the display name of the current thread's culture, so it follows the
            // device's language settings rather than its location.
            member.Region = Thread.CurrentThread.CurrentCulture.DisplayName;
            member.CreatedDate = "";
            member.ModifiedDate = "";
            member.IsUse = "Y";

            memberSetReq.Member = member;

            // The team credentials and the member record travel as separate arguments in one
            // backend call.
            await AzureFunctionService.Instance.SetMember(teamInfo, memberSetReq, _source.Token);
        }

    }
}
