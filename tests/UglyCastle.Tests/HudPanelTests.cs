/*
 * Drives the HUD through scripted input. Run takes commands such as "tap Name", "back" and "frames
 * N", and Shown tells whether a named object is showing. ToMap, Play and Win move the game to the
 * map, into a level and to the level's end. Each test follows the popups from the pause panel
 * through the end-of-game panel, the unlock panel, the marker's walk on the map and the
 * under-construction panel, checking which buttons appear and when. The frame counts give slide
 * and star animations time to finish before anything is asserted.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The HUD's popups, from the start through the map into a level: the level's end is raised as
/// the level's scripts raise it.
/// </summary>
public class HudPanelTests : GameStartTest
{
    /// <summary>From the start to the map, into the level's popup and Play; the level shows its HUD.</summary>
    private static void ToLevel(int level)
    {
        ToMap();
        Play(level);
    }

    [Fact]
    public void PauseButtonPausesAndResumeGoesOn()
    {
        ToLevel(0);
        Run("tap PauseButton");
        Assert.True(Shown("PausePanel"));
        Assert.True(Shown("HudScreenDim"));
        Assert.True(InGameViewModel.Instance.Context.IsGamePaused);
        Assert.True(JALVANEX.Global.Time.IsPaused());
        // The pause panel's sound button turns effects off and checks the PauseSoundOff box.
        Run("tap PauseSoundButton");
        Assert.False(JALVANEXOptionsHandler.IsSFXOn);
        Assert.True(GameObject.Find("PauseSoundOff").GetComponent<UICheckbox>().isChecked);
        // Fifteen frames let the pause panel slide away before the checks.
        Run("tap ResumeButton", "frames 15");
        Assert.False(Shown("PausePanel"));
        Assert.False(Shown("HudScreenDim"));
        Assert.False(JALVANEX.Global.Time.IsPaused());
        // Back pauses too.
        Run("back");
        Assert.True(Shown("PausePanel"));
    }

    [Fact]
    public void EndOfLevelShowsTheStarsAndTheButtonsThenGoesBackToTheMap()
    {
        ToLevel(0);
        Win(0);
        Run("frames 20");
        Assert.True(Shown("EOGPanel"));
        Assert.True(Shown("HudScreenDim"));
        // Twenty frames in, the panel is up but its buttons are not; by sixty frames the stars and
        // buttons have appeared.
        Assert.False(Shown("EOGMapButton"));
        Run("frames 40");
        Assert.True(Shown("Star1"));
        Assert.Equal(0.01f, GameObject.Find("Star1").transform.localScale.x, 3);
        Assert.True(Shown("EOGMapButton"));
        Assert.True(Shown("EOGNextButton"));
        // Level 0 is the newest unlocked level here, so no replay is offered.
        Assert.False(Shown("EOGReplayButton"));
        Run("tap EOGMapButton", "frames 5");
        Assert.True(Shown("Map"));
        Assert.False(InGameViewModel.Instance.m_screenDim.activeSelf);
    }

    [Fact]
    public void EndOfAnEarlierLevelOffersToReplayIt()
    {
        ToMap();
        // With levels up to 5 unlocked, level 0 counts as an earlier level, so its end offers a
        // replay.
        Main.LevelsInfo.P_MaxUnlockedLevel = 5;
        Play(0);
        Win(0);
        Run("frames 60");
        Assert.True(Shown("EOGReplayButton"));
        Run("tap EOGReplayButton", "frames 20");
        Assert.False(Shown("EOGPanel"));
        // Replaying keeps the HUD as the active UI root instead of returning to the map.
        Assert.Equal("HUD", UIRootManager.Instance.ActiveRootName);
    }

    [Fact]
    public void EndOfLevelRevealsABoostUnlockedThereBeforeItsButtons()
    {
        ToMap();
        Boost boost = BoostRegistry.Instance.m_boosts[0];
        // Marks the first boost as unlocked by level 0, so that level's end shows the unlock panel
        // before the end buttons.
        LevelsManager.Instance.m_unlocks.Add(new LevelsManager.UnlockPair { level = 0, unlockable = boost });
        Play(0);
        Win(0);
        Run("frames 110");
        Assert.True(Shown("UnlockPanel"));
        Boost unlocked = BoostRegistry.Instance.GetBoost(boost);
        Assert.Equal((string)unlocked.m_storeItem.m_displayName, GameObject.Find("UnlockedName").GetComponent<UILabel>().text);
        Assert.True(Shown("UnlockNextButton"));
        Assert.False(Shown("EOGMapButton"));
        // Showing the unlock panel also marks the boost as unlocked.
        Assert.True(unlocked.IsUnlocked);
        Run("tap UnlockNextButton", "frames 30");
        Assert.False(Shown("UnlockPanel"));
        Assert.True(Shown("EOGMapButton"));
    }

    [Fact]
    public void AfterAWinTheMarkerWalksOnAndTheNewLevelsPopupOpens()
    {
        ToLevel(0);
        Win(0);
        Run("frames 60", "tap EOGNextButton", "frames 5");
        Assert.True(Shown("Map"));
        // Input stays blocked while the marker walks to the next level; ninety frames later it is
        // released and level 2's popup is open.
        Assert.True(Shown("InputBlocker"));
        Run("frames 90");
        Assert.False(Shown("InputBlocker"));
        Assert.True(Shown("LevelInfoPanel"));
        Assert.Equal("2", GameObject.Find("LevelNumber").GetComponent<UILabel>().text);
        // Dimmed, though the first level's welcome dimmed the screen and was left unanswered.
        Assert.True(Shown("ScreenDim"));
        Assert.True(MarkerOn("Level2"));
    }

    [Fact]
    public void AWalkWithNoNodeOnTheMapToGoToEndsAndGivesTheMapBack()
    {
        ToLevel(0);
        // Renumbering the level-1 node to -1 leaves the walk with no node to reach; it must still
        // end, release input and re-enable the back button.
        System.Array.Find(MapControlUI.Instance.GetComponentsInChildren<MapLevel>(true), l => l.m_levelNum == 1).m_levelNum = -1;
        Win(0);
        Run("frames 60", "tap EOGNextButton", "frames 95");
        Assert.False(Shown("InputBlocker"));
        Assert.True(JALVANEX_UIDeviceBackButton.sIsBackButtonEnabled);
    }

    [Fact]
    public void AfterTheLastLevelTheUnderConstructionPanelShowsOnce()
    {
        ToMap();
        // With 7 unlocked and level 7 played, each win ends the last level; the under-construction
        // panel must appear the first time only.
        Main.LevelsInfo.P_MaxUnlockedLevel = 7;
        for (int i = 0; i < 2; i++)
        {
            Play(7);
            // Past the end of level's slide out from the time before.
            Run("frames 20");
            Win(0);
            Run("frames 60", "tap EOGMapButton", "frames 10");
            Assert.Equal(i == 0, Shown("UnderConstructionPanel"));
            if (i == 0)
            {
                Run("tap UnderConstructionOkButton", "frames 10");
            }
        }
    }

    [Fact]
    public void BackOnTheLastLevelsEndGoesToTheMapThenClosesTheUnderConstructionPanel()
    {
        ToMap();
        Main.LevelsInfo.P_MaxUnlockedLevel = 7;
        Play(7);
        Win(0);
        // Back at the last level's end goes to the map instead of pausing, and the
        // under-construction panel appears there.
        Run("frames 60", "back", "frames 10");
        Assert.False(InGameViewModel.Instance.Context.IsGamePaused);
        Assert.True(Shown("UnderConstructionPanel"));
        Run("back", "frames 10");
        Assert.False(Shown("UnderConstructionPanel"));
        Assert.True(Shown("Map"));
    }
}
