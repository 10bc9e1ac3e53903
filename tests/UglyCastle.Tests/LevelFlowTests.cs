/*
 * Drives whole levels through their HUD with scripted commands and checks pausing, leaving,
 * failing and retrying. Run takes window events such as "obscure" and "deactivate", taps on named
 * buttons and "frames N" waits. Shown reports whether a named panel or button is up, and State
 * reads the BlockManager's state. Level 3 serves for most flows, and level 6 covers the academy
 * case.
 */
using UglyCastle;
using UnityEngine;
using Xunit;

/// <summary>Pausing, leaving, failing and retrying a level, from its HUD.</summary>
public class LevelFlowTests : LevelTest
{
    private static BlockManager.eState State
    {
        get { return BlockManager.Instance.m_state; }
    }

    [Fact]
    public void LosingFocusOrGoingToTheBackgroundPausesPlay()
    {
        Enter(0);
        // Losing focus opens the pause panel and stops game time, and resuming needs a tap
        // followed by some frames.
        Run("obscure");
        Assert.True(Shown("PausePanel"));
        Assert.True(JALVANEX.Global.Time.IsPaused());
        Run("unobscure", "tap ResumeButton", "frames 15");
        Assert.False(JALVANEX.Global.Time.IsPaused());
        // A trip through the background also ends on the pause panel.
        Run("deactivate", "activate", "frames 2");
        Assert.True(Shown("PausePanel"));
    }

    [Fact]
    public void LeavingAsksOnlyOnceAMoveIsMadeAndQuitLeadsToTheRetryScreen()
    {
        Enter(3);
        SkipIntro();
        // With no move made yet, exit goes straight to the map without asking.
        Run("tap PauseButton", "tap PauseExitButton", "frames 5");
        Assert.True(Shown("Map"));

        Enter(3);
        SkipIntro();
        Stick("square", 8, 4);
        Run("tap PauseButton", "tap PauseExitButton", "frames 20");
        // Once a piece is stuck, exit asks for confirmation, and cancelling returns to the pause
        // panel.
        Assert.True(Shown("ExitConfirmPanel"));
        Run("tap ExitCancelButton", "frames 20");
        Assert.True(Shown("PausePanel"));
        Run("tap PauseExitButton", "frames 20", "tap QuitButton", "frames 30");
        Assert.Equal(BlockManager.eState.LOST, State);
        Assert.True(Shown("RetryPanel"));
    }

    [Fact]
    public void AFailedLevelOffersToKeepPlayingThenTheRetryScreenRestartsItThroughItsPopup()
    {
        Enter(3);
        SkipIntro();
        // Loses the level from outside the game rules, which leads to the failed panel.
        FailBase.ExternalLose();
        Run("frames 30");
        Assert.True(Shown("FailedPanel"));
        Assert.True(Shown("KeepPlayingButton"));
        Run("tap GiveUpButton", "frames 30");
        Assert.True(Shown("RetryPanel"));
        // Retry goes through the level info popup, and only its play button restarts the level.
        Run("tap RetryButton", "frames 30");
        Assert.True(Shown("LevelInfoPanel"));
        Run("tap LevelPlayButton", "frames 5");
        Assert.Equal(BlockManager.eState.PLAYING, State);
        Assert.False(Shown("RetryPanel"));

        FailBase.ExternalLose();
        Run("frames 30", "tap GiveUpButton", "frames 30", "tap RetryMapButton", "frames 30");
        Assert.True(Shown("Map"));
    }

    [Fact]
    public void AFailedAcademyLevelRestartsAtOnceAndGivesTheLifeBack()
    {
        Enter(6);
        SkipIntro();
        PlayerContext player = UC_PlayerManager.Instance.m_context;
        // A life is taken first so that the one given back on the restart shows as lives + 1.
        player.LoseLife();
        int lives = player.Lives;
        FailBase.ExternalLose();
        Run("frames 30");
        Assert.False(Shown("FailedPanel"));
        Assert.Equal(BlockManager.eState.PLAYING, State);
        Assert.Equal(lives + 1, player.Lives);
    }
}
