/*
 * Exposes the app's saved options as static properties, each a thin wrapper over
 * Xamarin.Essentials Preferences. Almost every key is the property's own name taken with nameof;
 * Team is the one exception. Getters return the stored value, or the given default when the key is
 * absent. Setters write through at once, with no caching or validation. Enum-backed options are
 * kept as ints, and several defaults are computed from the clock or from
 * TimerServerUtcSync.GetNetworkTime at read time. IOSCaptureDeviceType alone lives only in memory.
 */
using System;
using System.Collections.Generic;
using BarcodeScanner.Services;
using Xamarin.Essentials;

namespace BarcodeScanner.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// nameof ties the stored key to the property name, so renaming this or any similar
        /// property reads from a new key and leaves values saved under the old name unread. The
        /// default of 1 applies until a value is set.
        /// </summary>
        public static int ScannerCoutinueTime
        {
            get => Preferences.Get(nameof(ScannerCoutinueTime), 1);
            set => Preferences.Set(nameof(ScannerCoutinueTime), value);
        }
        public static bool IsScannerCoutinue
        {
            get => Preferences.Get(nameof(IsScannerCoutinue), true);
            set => Preferences.Set(nameof(IsScannerCoutinue), value);
        }
        /// <summary>
        /// Any int is stored as given, including zero or negative values. Nothing here clamps it to
        /// a frame-rate range.
        /// </summary>
        public static int Fps
        {
            get => Preferences.Get(nameof(Fps), 30);
            set => Preferences.Set(nameof(Fps), value);
        }
        /// <summary>
        /// Stores the int value of a ScanResolution member, defaulting to ScanResolution.Default.
        /// Callers cast it back to the enum, and an int that matches no member would still be saved
        /// and returned.
        /// </summary>
        public static int ScanningResolution
        {
            get => Preferences.Get(nameof(ScanningResolution), Convert.ToInt32(ScanResolution.Default));
            set => Preferences.Set(nameof(ScanningResolution), value);
        }
        public static bool IsFocusAreaOfScanBox
        {
            get => Preferences.Get(nameof(IsFocusAreaOfScanBox), false);
            set => Preferences.Set(nameof(IsFocusAreaOfScanBox), value);
        }
        /// <summary>
        /// Returns an empty string until a language has been saved.
        /// </summary>
        public static string Language
        {
            get => Preferences.Get(nameof(Language), string.Empty);
            set => Preferences.Set(nameof(Language), value);
        }
        /// <summary>
        /// Defaults of 170 for this height and 50 for BarcodeScanButtonHeight hold until each is
        /// set. Their unit is decided by the code that reads them.
        /// </summary>
        public static int ScanViewHeight
        {
            get => Preferences.Get(nameof(ScanViewHeight), 170);
            set => Preferences.Set(nameof(ScanViewHeight), value);
        }
        public static int BarcodeScanButtonHeight
        {
            get => Preferences.Get(nameof(BarcodeScanButtonHeight), 50);
            set => Preferences.Set(nameof(BarcodeScanButtonHeight), value);
        }
        public static bool IsScanRightAway
        {
            get => Preferences.Get(nameof(IsScanRightAway), true);
            set => Preferences.Set(nameof(IsScanRightAway), value);
        }
        /// <summary>
        /// The duplicate-scan flags are three independent keys. Nothing here keeps them consistent,
        /// so IsScanDuplicateCount defaults to true even while IsScanDuplicate defaults to false.
        /// </summary>
        public static bool IsScanDuplicate
        {
            get => Preferences.Get(nameof(IsScanDuplicate), false);
            set => Preferences.Set(nameof(IsScanDuplicate), value);
        }
        public static bool IsScanDuplicateCount
        {
            get => Preferences.Get(nameof(IsScanDuplicateCount), true);
            set => Preferences.Set(nameof(IsScanDuplicateCount), value);
        }
        public static bool IsScanDuplicateInput
        {
            get => Preferences.Get(nameof(IsScanDuplicateInput), false);
            set => Preferences.Set(nameof(IsScanDuplicateInput), value);
        }
        public static bool IsScanBeep
        {
            get => Preferences.Get(nameof(IsScanBeep), true);
            set => Preferences.Set(nameof(IsScanBeep), value);
        }
        public static bool IsScanVibrate
        {
            get => Preferences.Get(nameof(IsScanVibrate), true);
            set => Preferences.Set(nameof(IsScanVibrate), value);
        }

        /// <summary>
        /// UDID and ServerIP read as empty strings until set.
        /// </summary>
        public static string UDID
        {
            get => Preferences.Get(nameof(UDID), string.Empty);
            set => Preferences.Set(nameof(UDID), value);
        }
        public static string ServerIP
        {
            get => Preferences.Get(nameof(ServerIP), string.Empty);
            set => Preferences.Set(nameof(ServerIP), value);
        }
        /// <summary>
        /// Port is kept as text with a default of "11000", so callers parse it themselves, and a
        /// non-numeric value is stored without complaint.
        /// </summary>
        public static string Port
        {
            get => Preferences.Get(nameof(Port), "11000");
            set => Preferences.Set(nameof(Port), value);
        }
        public static bool IsBarcodeMasterDeleteInsert
        {
            get => Preferences.Get(nameof(IsBarcodeMasterDeleteInsert), false);
            set => Preferences.Set(nameof(IsBarcodeMasterDeleteInsert), value);
        }
        /// <summary>
        /// Stores the int value of an InsertPosition member, defaulting to InsertPosition.First.
        /// Callers convert it back to the enum.
        /// </summary>
        public static int NewBarcodePosition
        {
            get => Preferences.Get(nameof(NewBarcodePosition), Convert.ToInt32(InsertPosition.First));
            set => Preferences.Set(nameof(NewBarcodePosition), value);
        }
        /// <summary>
        /// Stores the int value of a CameraOption member, defaulting to CameraOption.Rear.
        /// </summary>
        public static int CameraFace
        {
            get => Preferences.Get(nameof(CameraFace), Convert.ToInt32(CameraOption.Rear));
            set => Preferences.Set(nameof(CameraFace), value);
        }
        /// <summary>
        /// Stored as a plain string with the default "BuiltInWideAngleCamera". No check ties it to
        /// any list of available devices.
        /// </summary>
        public static string SelectedCaptureDeviceType
        {
            get => Preferences.Get(nameof(SelectedCaptureDeviceType), "BuiltInWideAngleCamera");
            set => Preferences.Set(nameof(SelectedCaptureDeviceType), value);
        }
        public static bool DecimalPoint
        {
            get => Preferences.Get(nameof(DecimalPoint), false);
            set => Preferences.Set(nameof(DecimalPoint), value);
        }
        public static bool InspectionMode
        {
            get => Preferences.Get(nameof(InspectionMode), false);
            set => Preferences.Set(nameof(InspectionMode), value);
        }

        /// <summary>
        /// Feeds the computed default of IsSubValid while that key is absent.
        /// </summary>
        public static bool HasPurchasedSub
        {
            get => Preferences.Get(nameof(HasPurchasedSub), false);
            set => Preferences.Set(nameof(HasPurchasedSub), value);
        }
        /// <summary>
        /// C# evaluates the default argument before Preferences.Get looks up the key, so every read
        /// calls TimerServerUtcSync.GetNetworkTime, even when a date is already stored. While
        /// unset, the date reads as three days before that network time.
        /// </summary>
        public static DateTime SubPriceDate
        {
            get => Preferences.Get(nameof(SubPriceDate), TimerServerUtcSync.GetNetworkTime().AddDays(-3));
            set => Preferences.Set(nameof(SubPriceDate), value);
        }
        public static string SubPrice
        {
            get => Preferences.Get(nameof(SubPrice), string.Empty);
            set => Preferences.Set(nameof(SubPrice), value);
        }
        /// <summary>
        /// While unset, the default is the current UTC time of each read, so two reads before the
        /// first save return different values.
        /// </summary>
        public static DateTime TransactionDateUtc
        {
            get => Preferences.Get(nameof(TransactionDateUtc), DateTime.UtcNow);
            set => Preferences.Set(nameof(TransactionDateUtc), value);
        }
        /// <summary>
        /// Unset, it reads as the current UTC time. That time is then compared with network time in
        /// the default of IsSubValid.
        /// </summary>
        public static DateTime SubExpirationDate
        {
            get => Preferences.Get(nameof(SubExpirationDate), DateTime.UtcNow);
            set => Preferences.Set(nameof(SubExpirationDate), value);
        }
        public static string SubscriptionStateTeam
        {
            get => Preferences.Get(nameof(SubscriptionStateTeam), string.Empty);
            set => Preferences.Set(nameof(SubscriptionStateTeam), value);
        }
        /// <summary>
        /// Same pattern as SubPriceDate: an unset value reads as three days before network time,
        /// and that network time is fetched on every read.
        /// </summary>
        public static DateTime SyncStatusDate
        {
            get => Preferences.Get(nameof(SyncStatusDate), TimerServerUtcSync.GetNetworkTime().AddDays(-3));
            set => Preferences.Set(nameof(SyncStatusDate), value);
        }
        public static string OrderId
        {
            get => Preferences.Get(nameof(OrderId), string.Empty);
            set => Preferences.Set(nameof(OrderId), value);
        }
        public static string OriginalTransactionId
        {
            get => Preferences.Get(nameof(OriginalTransactionId), string.Empty);
            set => Preferences.Set(nameof(OriginalTransactionId), value);
        }
        public static string PurchaseToken
        {
            get => Preferences.Get(nameof(PurchaseToken), string.Empty);
            set => Preferences.Set(nameof(PurchaseToken), value);
        }
        /// <summary>
        /// The computed expression only matters while the key is absent. Once any value has been
        /// set, the stored bool is returned even after SubExpirationDate has passed. Because
        /// &amp;&amp; short-circuits, a false HasPurchasedSub skips reading the expiration date,
        /// though network time is still fetched only when HasPurchasedSub is true. Example:
        /// HasPurchasedSub true with an expiration one day after network time gives a default of
        /// true.
        /// </summary>
        public static bool IsSubValid
        {
            get => Preferences.Get(nameof(IsSubValid), HasPurchasedSub && SubExpirationDate > TimerServerUtcSync.GetNetworkTime());
            set => Preferences.Set(nameof(IsSubValid), value);
        }
        /// <summary>
        /// Team counterpart of IsSubValid, built from HasPurchasedSubTeam and SubExpirationDateTeam
        /// with the same rules: the stored value wins once it is set.
        /// </summary>
        public static bool IsSubValidTeam
        {
            get => Preferences.Get(nameof(IsSubValidTeam), HasPurchasedSubTeam && SubExpirationDateTeam > TimerServerUtcSync.GetNetworkTime());
            set => Preferences.Set(nameof(IsSubValidTeam), value);
        }
        public static string PaymentSkuId
        {
            get => Preferences.Get(nameof(PaymentSkuId), string.Empty);
            set => Preferences.Set(nameof(PaymentSkuId), value);
        }

        /// <summary>
        /// Kept as a string with the default "10"; callers interpret it.
        /// </summary>
        public static string ScannerDevice
        {
            get => Preferences.Get(nameof(ScannerDevice), "10");
            set => Preferences.Set(nameof(ScannerDevice), value);
        }
        /// <summary>
        /// BleLastGuid and BleLastName are separate keys, both empty until set, and nothing here
        /// updates them together.
        /// </summary>
        public static string BleLastGuid
        {
            get => Preferences.Get(nameof(BleLastGuid), string.Empty);
            set => Preferences.Set(nameof(BleLastGuid), value);
        }
        public static string BleLastName
        {
            get => Preferences.Get(nameof(BleLastName), string.Empty);
            set => Preferences.Set(nameof(BleLastName), value);
        }
        public static bool IsAutoConnect
        {
            get => Preferences.Get(nameof(IsAutoConnect), true);
            set => Preferences.Set(nameof(IsAutoConnect), value);
        }
        public static string BleScannerType
        {
            get => Preferences.Get(nameof(BleScannerType), string.Empty);
            set => Preferences.Set(nameof(BleScannerType), value);
        }
        /// <summary>
        /// IsCode128LengthMode defaults to false and Code128Length defaults to 0. The two are
        /// independent keys, so a length may be stored while the mode is off.
        /// </summary>
        public static bool IsCode128LengthMode
        {
            get => Preferences.Get(nameof(IsCode128LengthMode), false);
            set => Preferences.Set(nameof(IsCode128LengthMode), value);
        }
        public static int Code128Length
        {
            get => Preferences.Get(nameof(Code128Length), 0);
            set => Preferences.Set(nameof(Code128Length), value);
        }
        public static bool IsDoubleScanVibrate
        {
            get => Preferences.Get(nameof(IsDoubleScanVibrate), false);
            set => Preferences.Set(nameof(IsDoubleScanVibrate), value);
        }
        public static bool IsDoubleScanBeep
        {
            get => Preferences.Get(nameof(IsDoubleScanBeep), false);
            set => Preferences.Set(nameof(IsDoubleScanBeep), value);
        }
        public static bool IsOnlyScanBarcodeMaster
        {
            get => Preferences.Get(nameof(IsOnlyScanBarcodeMaster), false);
            set => Preferences.Set(nameof(IsOnlyScanBarcodeMaster), value);
        }
        public static bool IsHUD
        {
            get => Preferences.Get(nameof(IsHUD), false);
            set => Preferences.Set(nameof(IsHUD), value);
        }

        public static string Receipt
        {
            get => Preferences.Get(nameof(Receipt), string.Empty);
            set => Preferences.Set(nameof(Receipt), value);
        }
        /// <summary>
        /// Unlike the other properties, this one uses the literal key "TeamInfo" rather than
        /// nameof. Renaming the property keeps existing data, but changing the literal would lose
        /// it.
        /// </summary>
        public static string Team
        {
            get => Preferences.Get("TeamInfo", string.Empty);
            set => Preferences.Set("TeamInfo", value);
        }
        public static string AccessKey        {
            get => Preferences.Get(nameof(AccessKey), string.Empty);
            set => Preferences.Set(nameof(AccessKey), value);
        }
        public static string AdminPassword
        {
            get => Preferences.Get(nameof(AdminPassword), string.Empty);
            set => Preferences.Set(nameof(AdminPassword), value);
        }
        public static string AdminEmail
        {
            get => Preferences.Get(nameof(AdminEmail), string.Empty);
            set => Preferences.Set(nameof(AdminEmail), value);
        }
        
        public static string TeamUserName
        {
            get => Preferences.Get(nameof(TeamUserName), string.Empty);
            set => Preferences.Set(nameof(TeamUserName), value);
        }
        public static bool IsTeamMode
        {
            get => Preferences.Get(nameof(IsTeamMode), false);
            set => Preferences.Set(nameof(IsTeamMode), value);
        }
        public static bool IsTeamMemberSeparation
        {
            get => Preferences.Get(nameof(IsTeamMemberSeparation), false);
            set => Preferences.Set(nameof(IsTeamMemberSeparation), value);
        }
        public static bool IsTeamDataShare
        {
            get => Preferences.Get(nameof(IsTeamDataShare), false);
            set => Preferences.Set(nameof(IsTeamDataShare), value);
        }        
        public static bool IsTeam
        {
            get => Preferences.Get(nameof(IsTeam), false);
            set => Preferences.Set(nameof(IsTeam), value);
        }
        public static bool IsTeamAdmin
        {
            get => Preferences.Get(nameof(IsTeamAdmin), false);
            set => Preferences.Set(nameof(IsTeamAdmin), value);
        }     
        public static bool IsMainRefresh
        {
            get => Preferences.Get(nameof(IsMainRefresh), false);
            set => Preferences.Set(nameof(IsMainRefresh), value);
        }     
        public static bool IsPayTeam
        {
            get => Preferences.Get(nameof(IsPayTeam), false);
            set => Preferences.Set(nameof(IsPayTeam), value);
        }
        /// <summary>
        /// The Team-suffixed purchase properties repeat the individual subscription fields under
        /// their own keys, so a personal subscription and a team subscription are tracked
        /// independently.
        /// </summary>
        public static bool HasPurchasedSubTeam
        {
            get => Preferences.Get(nameof(HasPurchasedSubTeam), false);
            set => Preferences.Set(nameof(HasPurchasedSubTeam), value);
        }
        public static string OrderIdTeam
        {
            get => Preferences.Get(nameof(OrderIdTeam), string.Empty);
            set => Preferences.Set(nameof(OrderIdTeam), value);
        }
        public static string PurchaseTokenTeam
        {
            get => Preferences.Get(nameof(PurchaseTokenTeam), string.Empty);
            set => Preferences.Set(nameof(PurchaseTokenTeam), value);
        }
        public static string PaymentSkuIdTeam
        {
            get => Preferences.Get(nameof(PaymentSkuIdTeam), string.Empty);
            set => Preferences.Set(nameof(PaymentSkuIdTeam), value);
        }
        /// <summary>
        /// Unset, it reads as the current UTC time, as SubExpirationDate does.
        /// </summary>
        public static DateTime SubExpirationDateTeam
        {
            get => Preferences.Get(nameof(SubExpirationDateTeam), DateTime.UtcNow);
            set => Preferences.Set(nameof(SubExpirationDateTeam), value);
        }
        public static string OriginalTransactionIdTeam
        {
            get => Preferences.Get(nameof(OriginalTransactionIdTeam), string.Empty);
            set => Preferences.Set(nameof(OriginalTransactionIdTeam), value);
        }
        public static string ReceiptTeam
        {
            get => Preferences.Get(nameof(ReceiptTeam), string.Empty);
            set => Preferences.Set(nameof(ReceiptTeam), value);
        }

        /// <summary>
        /// Returns "DefaultTemplate" until another template name is saved.
        /// </summary>
        public static string ItemDataTemplate
        {
            get => Preferences.Get(nameof(ItemDataTemplate), "DefaultTemplate");
            set => Preferences.Set(nameof(ItemDataTemplate), value);
        }
        public static bool IsAlterBarcode
        {
            get => Preferences.Get(nameof(IsAlterBarcode), false);
            set => Preferences.Set(nameof(IsAlterBarcode), value);
        }
        /// <summary>
        /// IsScanDefaultQuantityZero and IsQuantityInputPopup both default to false and are stored
        /// independently.
        /// </summary>
        public static bool IsScanDefaultQuantityZero
        {
            get => Preferences.Get(nameof(IsScanDefaultQuantityZero), false);
            set => Preferences.Set(nameof(IsScanDefaultQuantityZero), value);
        }
        public static bool IsQuantityInputPopup
        {
            get => Preferences.Get(nameof(IsQuantityInputPopup), false);
            set => Preferences.Set(nameof(IsQuantityInputPopup), value);
        }

        /// <summary>
        /// Not backed by Preferences, so the list starts empty on each launch and its contents are
        /// never saved. The public setter lets callers replace the list instance, and all code
        /// shares the same static list.
        /// </summary>
        public static List<string> IOSCaptureDeviceType { get; set; } = new List<string>();
    }
}
