/*
 * Drives the game's UI through LevelTest's tap and frame commands against the test store in
 * CurrentApp, which ResetForTest empties before and after each test so no bought mark or listing
 * carries over. The tests cover the lives refill and no-ads purchases, a skull pack paying for a
 * boost, keeping on after a lost level for 50 skulls, the life timer, and a listing that omits or
 * garbles products. Player and Skulls read live state from the player manager and the currency
 * store, while Label and Shown read what the UI displays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using UnityEngine;
using Windows.ApplicationModel.Store;
using Xunit;

/// <summary>
/// The store's buttons and what bought items give, and the lives, from the start. The store
/// answers unpaid: a purchase is paid only where a test marks its product bought.
/// </summary>
public class StoreLivesTests : LevelTest
{
    public StoreLivesTests()
    {
        CurrentApp.ResetForTest();
    }

    public override void Dispose()
    {
        CurrentApp.ResetForTest();
        base.Dispose();
    }

    private static PlayerContext Player
    {
        get { return UC_PlayerManager.Instance.m_context; }
    }

    private static string Label(string path)
    {
        return GameObject.Find(path).GetComponent<UILabel>().text;
    }

    private static int Skulls
    {
        get { return JALVANEXCurrency.Instance.GetCurrencyAmount("skulls"); }
    }

    [Fact]
    public void AStoreButtonShowsItsItemAndAnUnpaidPurchaseEndsWithNothingBought()
    {
        // One lost life leaves four, so a refill is on offer. The unpaid purchase shows the
        // processing text, clears it within three frames and leaves the count at 4 with the lives
        // panel still open.
        Player.LoseLife();
        Run("tap LivesButton", "frames 10");
        Assert.Equal("Refill Lives", Label("RefillLivesButton/Name"));
        Assert.Equal("All your lives back now", Label("RefillLivesButton/Desc"));
        Assert.Equal("$0.99", Label("RefillLivesButton/Cost"));

        Run("tap RefillLivesButton");
        Assert.True(Shown("ProcessingText"));
        Run("frames 3");
        Assert.False(Shown("ProcessingText"));
        Assert.Equal(4, Player.Lives);
        Assert.True(Shown("LivesPanel"));
    }

    [Fact]
    public void BoughtLivesRefillThemAndBoughtNoAdsTurnsTheAdsOff()
    {
        Player.LoseLife();
        Player.LoseLife();
        // Marked bought before the tap, the refill takes two lost lives back to the full five and
        // closes the lives panel.
        CurrentApp.MarkBoughtForTest("uc.lives");
        Run("tap LivesButton", "frames 10", "tap RefillLivesButton", "frames 10");
        Assert.Equal(5, Player.Lives);
        Assert.False(Shown("LivesPanel"));

        // Paid while the store's purchase page is open.
        GameObject.Find("NoAdsButton").SendMessage("OnClick");
        // Pumping the dispatcher opens the purchase page. Marking the product bought only after
        // that means payment happens while the page is open, and the result lands within three
        // frames.
        Dispatcher.Pump();
        CurrentApp.MarkBoughtForTest("uc.noads");
        Run("frames 3");
        Assert.True(JALVANEXAdManager.Instance.AreAdsDisabled);
        Assert.True(Shown("NoAdsButton/Owned"));
        Assert.Equal("", Label("NoAdsButton/Cost"));
    }

    [Fact]
    public void ABoughtPackOfSkullsPaysForABoost()
    {
        // The A/B data gives the small pack its product id and a value of 100, which the purchase
        // adds to the skulls.
        RRGABTestManager.Instance.ReceiveABTestData(new Dictionary<string, Dictionary<string, string>>
        {
            { "IAP.small", new Dictionary<string, string> { { "id", "uc.skulls.small" }, { "currencyType", "0" }, { "currencyValue", "100" } } },
        });
        CurrentApp.MarkBoughtForTest("uc.skulls.small");
        Run("tap SkullsSmallButton", "frames 3");
        Assert.Equal(100, Skulls);

        Boost ghost = BoostRegistry.Instance.GetBoost(BoostContext.eBoostType.BLOCK_GHOST);
        // The boost's context is applied to a fresh UI root so that Main.SelectedBoost holds the
        // context whose IncCharges the purchase adds.
        NguiRootContext chosen = new GameObject("ChosenBoost").AddComponent<NguiRootContext>();
        ghost.ApplyContext(chosen);
        Main.SelectedBoost = (BoostContext)chosen.Context;
        int charges = ghost.Charges;
        // The first Buy spends all 100 skulls and adds IncCharges charges. With no skulls left,
        // the second Buy returns false.
        Assert.True(ghost.m_storeItem.Buy());
        Assert.Equal(charges + Main.SelectedBoost.IncCharges, ghost.Charges);
        Assert.True(Main.SelectedBoost.IncCharges > 0);
        Assert.Equal(0, Skulls);
        Assert.False(ghost.m_storeItem.Buy());
    }

    [Fact]
    public void KeepingOnAfterAFailureIsRefusedWithoutSkullsAndBoughtWithThem()
    {
        Enter(3);
        SkipIntro();
        // ExternalLose ends the level as a loss, and thirty frames let the failed panel appear
        // with the keep-playing price.
        FailBase.ExternalLose();
        Run("frames 30");
        Assert.Equal("50", Label("KeepPlayingButton/Cost"));
        Assert.Equal("skulls", GameObject.Find("KeepPlayingButton/Currency").GetComponent<UISprite>().spriteName);

        // With no skulls the tap starts no processing, and the level stays lost.
        Run("tap KeepPlayingButton", "frames 10");
        Assert.False(Main.IsProcessing);
        Assert.True(Shown("FailedPanel"));
        Assert.Equal(BlockManager.eState.LOST, BlockManager.Instance.m_state);

        // With exactly 50 skulls the same tap spends them all, closes both panels and resumes play
        // without pausing time.
        JALVANEXCurrency.Instance.AddCurrency("skulls", 50);
        Run("tap KeepPlayingButton", "frames 30");
        Assert.Equal(0, Skulls);
        Assert.False(Shown("FailedPanel"));
        Assert.False(Shown("RetryPanel"));
        Assert.Equal(BlockManager.eState.PLAYING, BlockManager.Instance.m_state);
        Assert.Equal(3, InGameViewModel.Instance.Context.BrokenBlockCount);
        Assert.False(JALVANEX.Global.Time.IsPaused());
    }

    [Fact]
    public void TheFirstMoveCostsALifeTheyComeBackOnTheClockAndWithoutThemNoLevelStarts()
    {
        Enter(3);
        SkipIntro();
        // Sticking shapes spends one life, taking five down to four.
        Stick("square", 8, 4);
        Stick("square", 8, 6);
        Assert.Equal(4, Player.Lives);
        // Pause, exit and quit lead back to the map, whose timer shows a full period until the
        // next life, less the few seconds the frames took.
        Run("tap PauseButton", "tap PauseExitButton", "frames 20", "tap QuitButton", "frames 30", "tap RetryMapButton", "frames 30");
        Assert.True(Shown("Map"));
        Assert.Equal("4", Label("LivesButton/Lives"));
        Assert.Matches("^(29:5[0-9]|30:00)$", Label("LivesButton/NextLife"));

        // The saved time as the lives left it: all spent, the next one due in ten minutes.
        Player.P_FullLivesTime = DateTime.UtcNow.AddSeconds(4 * PlayerContext.kSecondsPerLife + 600);
        // With no lives left, tapping a level opens the lives panel instead of the level info.
        Run("tap Level1", "frames 10");
        Assert.True(Shown("LivesPanel"));
        Assert.False(Shown("LevelInfoPanel"));
        Assert.Equal("0", Label("LivesPanel/LivesLeft"));
        Assert.Matches("^(9:5[0-9]|10:00)$", Label("LivesPanel/NextLifeIn"));
        // The clock past that time: one life is back.
        Player.P_FullLivesTime = DateTime.UtcNow.AddSeconds(4 * PlayerContext.kSecondsPerLife - 60);
        Run("frames 1");
        Assert.Equal("1", Label("LivesPanel/LivesLeft"));
        Assert.Equal("1", Label("LivesButton/Lives"));
    }

    [Fact]
    public void AProductTheStoreDoesNotListIsReportedAndShowsNoPrice()
    {
        Directory.CreateDirectory(DataPath);
        // The listing leaves out uc.skulls.large, which the SkullsLarge store item asks for.
        File.WriteAllLines(Path.Combine(DataPath, "products.txt"), new[] { "uc.noads;Durable;$1.99;Remove Ads", "uc.lives;Consumable;$0.99;Refill Lives", "uc.skulls.small;Consumable;$0.99;Bag of Skulls" });
        CurrentApp.ResetForTest();
        // Console output is captured only for the launch and restored in finally, so a failing
        // launch cannot leave it redirected.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Launch();
            ToMap();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Error: Store item SkullsLarge: product uc.skulls.large is not in the store's listing", output.ToString());
        // The unlisted product shows an empty price, while a listed one keeps its own.
        Assert.Equal("", Label("SkullsLargeButton/Cost"));
        Assert.Equal("$0.99", Label("SkullsSmallButton/Cost"));
    }

    [Fact]
    public void ABadLineInTheListingLeavesTheOtherProductsUnownedAndTheirButtonsWorking()
    {
        Directory.CreateDirectory(DataPath);
        // The first line has only two fields. Even so, the game must start, no product may read as
        // owned, and purchases must still fail unpaid without breaking the buttons.
        File.WriteAllLines(Path.Combine(DataPath, "products.txt"), new[] { "uc.noads;Durable", "uc.lives;Consumable;$0.99;Refill Lives" });
        CurrentApp.ResetForTest();
        Launch();
        ToMap();
        Assert.False(Shown("NoAdsButton/Owned"));
        Player.LoseLife();
        // Neither the no-ads nor the refill tap is paid, so lives stay at 4.
        Run("tap NoAdsButton", "tap LivesButton", "frames 10", "tap RefillLivesButton", "frames 3");
        Assert.Equal(4, Player.Lives);
    }
}
