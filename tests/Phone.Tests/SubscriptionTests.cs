/*
 * Checks the paid-state settings after a store sync, and the line count the free tier uses.
 * SyncStatus, run against a store account with no purchases, clears HasPurchasedSub, IsSubValid
 * and IsPayTeam, even with twenty days left before expiry.
 */
using System;
using System.Threading.Tasks;
using BarcodeScanner.Helpers;
using BarcodeScanner.Services;

namespace Phone.Tests;

public class SubscriptionTests
{
    [Fact]
    public async Task SyncWithAStoreAccountThatBoughtNothingEndsAPaidState()
    {
        Settings.IsTeamMode = Settings.IsTeam = false;
        Settings.HasPurchasedSub = true;
        Settings.SubExpirationDate = DateTime.UtcNow.AddDays(20);
        Settings.IsPayTeam = true;
        Assert.True(Settings.IsSubValid);

        await SyncSubsStatusService.GetInstance().SyncStatus();

        Assert.False(Settings.HasPurchasedSub);
        Assert.False(Settings.IsSubValid);
        Assert.False(Settings.IsPayTeam);
    }

    [Fact]
    public async Task FreeTierCountsTheLinesInUseOfEveryList()
    {
        var db = await BarcodeDatabaseTests.EmptyDatabase();
        var a = await BarcodeDatabaseTests.NewList(db, "Shelf A", "1", "2", "3");
        await BarcodeDatabaseTests.NewList(db, "Shelf B", "4", "5");
        // Shelf A's lines are deleted outright, so only Shelf B's two and Shelf C's one are
        // counted: 3.
        await db.ExecuteDeleteSubTableAsync<BarcodeScanner.Models.BarcodeItemsModel>(a.ID);
        await BarcodeDatabaseTests.NewList(db, "Shelf C", "6");

        Assert.Equal(3, await db.GetBarcodeScanCountAsync());
    }
}
