using System;
using System.Collections.Generic;
using Windows.ApplicationModel.Store;
using UnityEngine;
using Xunit;

/// <summary>
/// The map's gate after the fourth level: reached as the furthest level is won, then opened by
/// friends' help, by quests or by the store's item (Facebook and the game's server as their
/// stand-ins answer; Xbox Live is not signed in).
/// </summary>
public class GateTests : LevelTest
{
    public GateTests()
    {
        // LevelTest went to the map already: these tests start as a first launch, on a phone of
        // their own without Xbox Live.
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", System.IO.Path.Combine(DataPath, "phone"));
        ForgetHooks();
        SocialStart.Xbox(false);
        Launch();
        UnityEngine.Random.seed = 7;
    }

    public override void Dispose()
    {
        CurrentApp.ResetForTest();
        base.Dispose();
    }

    private static GateContext Gate
    {
        get { return SocialGateManager.Instance.m_context.GetGate(3); }
    }

    /// <summary>Frames until the object shows, at most the given seconds of game time.</summary>
    private static void Until(string name, float seconds)
    {
        Assert.True(RunUntil(() => Shown(name), seconds), name);
    }

    /// <summary>The fourth level, the furthest one open, won as its level reports it, from its popup on the map.</summary>
    private static void ReachGate()
    {
        Main.LevelsInfo.P_MaxUnlockedLevel = 3;
        Run("tap Level4", "frames 5");
        LevelsManager.Instance.ReportBeatCurrentLevel(100);
        Run("tap LevelCloseButton", "frames 5");
    }

    [Fact]
    public void WinningTheFurthestLevelBeforeTheGateBlocksTheMapAndOpensItsPanel()
    {
        ToMap();
        // The first three levels won before: the marker stands on the fourth.
        Main.LevelsInfo.P_MaxUnlockedLevel = 3;
        MapControlUI.Instance.SetPlayerMarkerInitialPos();
        Enter(3);
        SkipIntro();
        Stick("square", 9, 3);
        Until("UnlockNextButton", 20f);
        Run("tap UnlockNextButton");
        Until("EOGNextButton", 5f);
        Run("tap EOGNextButton", "frames 120");
        Assert.Equal(GateContext.eActiveState.REACHED, Gate.P_ActiveState_InCode);
        Assert.Equal(3, Main.LevelsInfo.P_MaxUnlockedLevel);
        Assert.True(MarkerOn("Gate"));
        Assert.True(Shown("GatePanel"));
        Run("tap GateCloseButton", "tap Level5", "frames 5");
        Assert.False(Shown("LevelInfoPanel"));
        Run("tap Gate", "frames 5");
        Assert.True(Shown("GatePanel"));
    }

    [Fact]
    public void FriendsHelpOpensTheGateAndTheMarkerWalksOn()
    {
        Run("frames 100", "tap FacebookOKButton", "frames 5", "tap PlayButton", "frames 5");
        ReachGate();
        // Three friends' help waits in Messages.
        Run("tap MessagesButton", "frames 5", "tap MessagesSelectAllButton", "tap MessagesAcceptButton", "frames 5");
        Assert.Equal(3, Gate.FriendsAcquired);
        Run("tap Gate", "tap GateFriendsButton", "frames 5");
        Assert.Equal(50, GameObject.Find("Helper3").GetComponent<UITexture>().mainTexture.width);
        Run("tap FriendsCloseButton", "frames 120");
        Assert.Equal(GateContext.eActiveState.UNLOCKED, Gate.P_ActiveState_InCode);
        Assert.Equal(4, Main.LevelsInfo.P_MaxUnlockedLevel);
        Assert.True(MarkerOn("Level5"));
        Assert.Equal("5", GameObject.Find("LevelNumber").GetComponent<UILabel>().text);
        // The mountains open with the gate, and the player's wall tells of it.
        Assert.False(Shown("Lock2"));
        Assert.Contains("\tUnlocked Kingdom 2!\t", System.IO.File.ReadAllText(System.IO.Path.Combine(DataPath, "phone", "facebook_feed.txt")));
    }

    [Fact]
    public void HelpPastTheGatesPortraitsIsLeftWhenTheFriendsNeededRiseAfterItWasBuilt()
    {
        ToMap();
        ReachGate();
        Func<string, Dictionary<string, Dictionary<string, string>>> gatesData = n => new Dictionary<string, Dictionary<string, string>>
        {
            { "GatesData", new Dictionary<string, string> { { "frndsReq", n } } },
        };
        RRGABTestManager.Instance.ReceiveABTestData(gatesData("5"));
        try
        {
            for (int i = 1; i <= 4; i++)
            {
                SocialGateManager.Instance.m_context.ReceiveFriendHelp("10000000000000" + i);
            }
            Assert.Equal(3, Gate.FriendsAcquired);
        }
        finally
        {
            RRGABTestManager.Instance.ReceiveABTestData(gatesData("3"));
        }
    }

    [Fact]
    public void QuestsOneADayOpenTheGate()
    {
        ToMap();
        ReachGate();
        Run("tap Gate", "tap GateQuestsButton", "frames 5", "tap QuestsPlayButton", "frames 5");
        Assert.Equal("1", GameObject.Find("LevelNumber").GetComponent<UILabel>().text);
        Run("tap LevelPlayButton", "frames 5");
        SkipIntro();
        // The quest's score is the level's first star.
        Stick("square", 8, 5);
        Stick("bar", 9, 3);
        Stick("bar", 6, 3);
        Assert.Equal(QuestContext.eState.COMPLETED, Gate.QuestCollection.GetItem(0).P_State_InCode);
        Until("EOGMapButton", 30f);
        Run("tap EOGMapButton", "frames 10");
        // Back on the map the quest is over: the next level played is an ordinary one.
        Assert.False(SocialGateManager.Instance.m_context.IsDoingQuest);
        Run("tap Gate", "tap GateQuestsButton", "frames 5");
        Assert.StartsWith("23:59:", GameObject.Find("QuestsNextIn").GetComponent<UILabel>().text);
        // A day later each, the other two are done as the first was.
        for (int i = 1; i < 3; i++)
        {
            Gate.P_TimeTilQuest = DateTime.UtcNow;
            Assert.Equal(QuestContext.eState.UNLOCKED, Gate.SyncNextQuestLockState());
            SocialGateManager.Instance.m_context.CompleteQuest();
        }
        Run("tap QuestsCloseButton", "frames 5");
        Assert.Equal(GateContext.eActiveState.UNLOCKED, Gate.P_ActiveState_InCode);
        Assert.Equal(4, Main.LevelsInfo.P_MaxUnlockedLevel);
    }

    [Fact]
    public void TheStoresItemClearsTheGateOnceBought()
    {
        ToMap();
        ReachGate();
        Run("tap Gate", "frames 5");
        Assert.Equal("$0.99", GameObject.Find("GateBuyCost").GetComponent<UILabel>().text);
        // The store takes no payment.
        Run("tap GateBuyButton", "frames 10");
        Assert.Equal(GateContext.eActiveState.REACHED, Gate.P_ActiveState_InCode);
        CurrentApp.MarkBoughtForTest("uc.unblock");
        Run("tap GateBuyButton", "frames 10");
        Assert.Equal(GateContext.eActiveState.UNLOCKED, Gate.P_ActiveState_InCode);
        Assert.Equal(4, Main.LevelsInfo.P_MaxUnlockedLevel);
    }
}
