/*
 * Plays the game through its Program commands from a fresh launch, checking the title, the map,
 * its popups and panels, the music and window resizing. GameStartTest resets the engine loop and
 * the game's statics before each test and then calls Program.Start. It offers helpers that chain
 * typed commands: ToMap reaches the map, Play enters a level and Win ends one as won. Queries
 * report which objects are active, which clip plays and where the map marker stands. Launch does
 * not clear the data folder, so a relaunch within a test sees what the game saved.
 */
using System;
using System.IO;
using System.Reflection;
using UglyCastle;
using UnityEngine;
using Xunit;
using Application = UnityEngine.Application;

/// <summary>
/// Base of the tests that play the game from its start, through Program and typed commands: each
/// starts the title afresh, as a first launch (the game's statics back to their launch values).
/// </summary>
public abstract class GameStartTest : EngineTest
{
    protected GameStartTest()
    {
        Launch();
    }

    /// <summary>Starts the app as a new process would, on what the data folder keeps.</summary>
    protected static void Launch()
    {
        // All resets come before Program.Start so that the start reads launch values.
        EngineLoop.Reset();
        // Scene singletons whose own OnDestroy keeps the instance (the popup manager's) are gone too.
        foreach (System.Type type in typeof(ViewModel).Assembly.GetTypes())
        {
            // Only types whose direct base is a closed MonoSingleton<> are matched; each closed
            // generic type has its own static ms_instance, so it is read from BaseType and cleared
            // for each singleton separately.
            if (type.BaseType != null && type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(MonoSingleton<>))
            {
                type.BaseType.GetField("ms_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }
        typeof(UC_GameInfo).GetField("ms_bInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        UC_GameInfo.SetCrypt();
        // Sound and music go back on here, so a test that finds them off after Launch is reading
        // the saved choice.
        typeof(JALVANEXOptionsHandler).GetField("m_bSfxOn", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        typeof(JALVANEXOptionsHandler).GetField("m_bMusicOn", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        MapControlUI.sMoveToNextLevel = false;
        MapControlUI.sOpenLevelPopupAfterMove = false;
        MapControlUI.sAlreadyViewedUnderConstruction = false;
        JALVANEX_UIDeviceBackButton.sIsBackButtonEnabled = true;
        // Both the game's own pause and the engine's time scale are reset, as tests leave either
        // changed.
        JALVANEX.Global.Time.UnPause();
        UnityEngine.Time.timeScale = 1f;
        Program.Start();
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            // The result of each command is ignored; a test that needs it, such as back on the
            // title, calls Program.Run itself.
            Program.Run(command);
        }
    }

    /// <summary>From the title's first launch to the map: past the splash and the Facebook offer, Play.</summary>
    protected static void ToMap()
    {
        // A hundred frames take the title past its splash, which is still showing after five.
        Run("frames 100", "tap FacebookNoThanksButton", "tap PlayButton", "frames 5");
    }

    /// <summary>From the map into the level's popup and Play, past its goals intro.</summary>
    protected static void Play(int level)
    {
        // The level is zero-based and the node names one-based: Play(0) taps Level1.
        Run("tap Level" + (level + 1), "frames 10", "tap LevelPlayButton", "frames 2");
        // As the level's block manager does when it wakes.
        UIRootManager.Instance.SetActiveUIRoot("HUD");
        Run("frames 2");
        // A level's goals intro holds the game until its countdown ends.
        for (int i = 0; i < 600 && JALVANEX.Global.Time.IsPaused(); i++)
        {
            // At most 600 single frames; if the game is still paused after them, Play returns
            // without failing and the test's own checks decide.
            Run("frames 1");
        }
    }

    /// <summary>The level is won with the score: reported, then the end of level raised, as the block manager does.</summary>
    protected static void Win(int score)
    {
        // The score is set and reported before the delegate is raised, so whatever handles the end
        // of level reads it; invoking the delegate throws if no handler is set.
        InGameViewModel.Instance.Context.ScoreInfo.Score = score;
        LevelsManager.Instance.ReportBeatCurrentLevel(score);
        Main.m_LevelEndedDelegate();
    }

    protected static bool Shown(string name)
    {
        // GameObject.Find returns only active objects, so an inactive panel counts as not shown.
        return GameObject.Find(name) != null;
    }

    /// <summary>Whether the music player plays the clip, on either of its channels.</summary>
    protected static bool Playing(string clip)
    {
        // Both channels are checked because during a crossfade the old and new clips play at the
        // same time.
        foreach (AudioSource channel in new[] { MusicPlayer.Instance.ch1, MusicPlayer.Instance.ch2 })
        {
            if (channel.isPlaying && channel.clip.name == clip)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Whether the map's marker stands on the level (it stands off it by its offset).</summary>
    protected static bool MarkerOn(string level)
    {
        Transform marker = MapControlUI.Instance.m_playerMarker.transform;
        // The offset is taken off the marker's local position and the result moved into world
        // space by the marker's parent; for example a marker at local (135, 65, -35) stands for
        // the local point (100, 100, 0).
        Vector3 on = marker.parent.TransformPoint(marker.localPosition - new Vector3(35f, -35f, -35f));
        // A hundredth of a unit of world distance is allowed for float error.
        return (on - GameObject.Find(level).transform.position).magnitude < 0.01f;
    }

    protected static Ui Main
    {
        // The menu view model's context, from which the tests read level, player and score state
        // and the end-of-level delegate.
        get { return ViewModel.Instance.Context; }
    }
}

/// <summary>The title, the map and its popups, as a player reaches them from the start.</summary>
public class MenuTests : GameStartTest
{
    [Fact]
    public void StartsTheServicesOnceAndBuildsTheMenuContext()
    {
        // Destroyed after Launch, so the first frames must create the config again; the later
        // Assert.Same shows that reaching the map creates no second one.
        Singleton<GameConfig>.StaticDestroy();
        Run("frames 5");
        GameConfig config = Singleton<GameConfig>.Instance;
        Assert.NotNull(config);
        Assert.Equal("invalid", JALVANEXPlayer.Instance.PID);
        ToMap();
        Assert.Same(config, Singleton<GameConfig>.Instance);
        Assert.Equal("Main", UIRootManager.Instance.ActiveRootName);
        Assert.True(InGameViewModel.Exists());
    }

    [Fact]
    public void TitleShowsTheSplashThenTheTitleWithItsMusicAndPlayLeadsToTheMap()
    {
        Run("frames 5");
        // Five frames in, only the splash shows; by a hundred frames the title has replaced it.
        Assert.True(Shown("SplashPanel"));
        Assert.False(Shown("TitlePanel"));
        Run("frames 95");
        Assert.False(Shown("SplashPanel"));
        Assert.True(Shown("PlayButton"));
        Assert.Equal("TitleMusic", MusicPlayer.Instance.ch1.clip.name);
        Assert.True(MusicPlayer.Instance.ch1.isPlaying);
        Run("tap FacebookNoThanksButton");
        // The social buttons show, less the Xbox Live one, which is hidden on the phone.
        Assert.True(Shown("FacebookSignedIn"));
        Assert.False(Shown("XboxSignInButton"));
        Run("tap PlayButton");
        Assert.True(Shown("LoadingText"));
        Run("frames 5");
        Assert.Equal("MenuScene", Application.loadedLevelName);
        Assert.True(Shown("Level1"));
    }

    [Fact]
    public void BackOnTheTitleQuits()
    {
        Run("frames 100");
        // Program.Run returns false for the back that quits the app.
        Assert.False(Program.Run("back"));
        Assert.True(Application.isQuitting);
    }

    [Fact]
    public void MapShowsOpenLevelsLockedAreasAndTheMarkerOnTheFurthestLevel()
    {
        ToMap();
        Assert.True(Open("Level1"));
        Assert.False(Open("Level2"));
        Assert.False(Shown("Lock1"));
        Assert.True(Shown("Lock2"));
        Assert.True(MarkerOn("Level1"));

        // Progress made in a level (its HUD shown) shows when the map comes back.
        UIRootManager.Instance.SetActiveUIRoot("HUD");
        // Index 5 is the sixth level, so Level6 opens and Level7 stays locked.
        Main.LevelsInfo.P_MaxUnlockedLevel = 5;
        UnityEngine.Object.FindObjectOfType<InGameHUDController>().ExitToMap();
        Run("frames 5");
        Assert.True(Open("Level6"));
        Assert.False(Open("Level7"));
        Assert.False(Shown("Lock2"));
        Assert.True(MarkerOn("Level6"));
    }

    [Fact]
    public void LevelIsChosenOnTheMapAndStartedFromItsPopup()
    {
        ToMap();
        // Level2 is still locked, so tapping it opens no popup.
        Run("tap Level2", "frames 10");
        Assert.False(Shown("LevelInfoPanel"));
        Run("tap Level1", "frames 10");
        Assert.True(Shown("LevelInfoPanel"));
        Assert.True(Shown("ScreenDim"));
        Assert.Equal("1", GameObject.Find("LevelNumber").GetComponent<UILabel>().text);
        Run("tap LevelPlayButton", "frames 1");
        Assert.Equal(LevelsManager.Instance.GetSceneFor(0), Application.loadedLevelName);
        Assert.Equal(0, Main.LevelsInfo.CurrentLevel);
    }

    [Fact]
    public void PopupOpenedRightAfterAnotherClosedKeepsTheDim()
    {
        ToMap();
        // The reopening tap follows the close with no frame run between them.
        Run("tap Level1", "frames 10", "tap LevelCloseButton", "tap Level1", "frames 15");
        Assert.True(Shown("LevelInfoPanel"));
        Assert.True(Shown("ScreenDim"));
    }

    [Fact]
    public void WithNoLivesTheLivesPanelOpensInsteadOfTheLevelPopup()
    {
        ToMap();
        // Losing kMaxLives lives from a full count leaves none.
        for (int i = 0; i < PlayerContext.kMaxLives; i++)
        {
            Main.PlayerInfo.LoseLife();
        }
        Run("tap Level1", "frames 10");
        Assert.False(Shown("LevelInfoPanel"));
        Assert.True(Shown("LivesPanel"));
        Assert.Equal("0", GameObject.Find("LivesLeft").GetComponent<UILabel>().text);
    }

    [Fact]
    public void MenuOpensItsPanelsAndGoesBackToTheTitle()
    {
        ToMap();
        Run("tap SettingsButton", "frames 20");
        // A tween factor of 1 means the settings panel has finished opening.
        Assert.True(MenuControlUI.Instance.m_settingsPanelTween.tweenFactor >= 1f);
        Run("tap AchievementsButton", "frames 1");
        Assert.True(Shown("AchievementsPanel"));
        Run("back", "frames 1");
        Assert.False(Shown("AchievementsPanel"));
        Run("tap LeaderboardsButton", "frames 1", "tap LeaderboardsBackButton");
        Run("tap HelpButton", "frames 10");
        Assert.True(Shown("HelpPanel"));
        Run("tap HelpCloseButton", "frames 10", "tap LivesButton", "frames 10");
        Assert.True(Shown("LivesPanel"));
        Run("tap LivesCloseButton", "frames 10", "tap CreditsButton");
        Assert.Contains("http://svc.game.example/CreditsPage/Credits.html", Application.OpenedURLs);

        // Back on the map leaves for the title, which plays its music again and offers Play.
        Run("back", "frames 100");
        Assert.Equal("TitleScene", Application.loadedLevelName);
        Assert.False(Shown("Map"));
        Assert.True(Shown("PlayButton"));
        Assert.True(Playing("TitleMusic"));
        Run("tap PlayButton", "frames 5");
        Assert.True(Shown("Map"));
    }

    [Fact]
    public void SoundAndMusicAreSwitchedFromTheMenuAndKept()
    {
        ToMap();
        Assert.True(Playing("MapMusic"));
        Run("tap SoundButton", "tap MusicButton", "frames 1");
        Assert.False(JALVANEXOptionsHandler.IsSFXOn);
        Assert.False(JALVANEXOptionsHandler.IsMusicOn);
        Assert.True(GameObject.Find("SoundOff").GetComponent<UICheckbox>().isChecked);
        Assert.True(GameObject.Find("MusicOff").GetComponent<UICheckbox>().isChecked);
        Assert.False(Playing("MapMusic"));

        // A new launch keeps the choice: the title stays silent.
        Launch();
        // Launch put sound back on, so sound still off here can only come from the saved choice.
        Run("frames 100");
        Assert.False(JALVANEXOptionsHandler.IsSFXOn);
        Assert.False(Playing("TitleMusic"));
    }

    [Fact]
    public void EachScreenPlaysItsMusicCrossfadingFromTheOneBefore()
    {
        Run("frames 100");
        Assert.True(Playing("TitleMusic"));
        Assert.True(MusicPlayer.Instance.ch1.loop);
        Run("tap FacebookNoThanksButton", "tap PlayButton", "frames 5");
        Assert.True(Playing("MapMusic"));
        Run("tap ExitToTitleButton", "frames 10");
        // The title fades in while the map fades out.
        Assert.True(Playing("MapMusic") && Playing("TitleMusic"));
        // Thirty more frames finish the crossfade.
        Run("frames 30");
        Assert.False(Playing("MapMusic"));
        Assert.True(Playing("TitleMusic"));
    }

    [Fact]
    public void TrackAskedForDuringACrossfadePlays()
    {
        ToMap();
        // Ten frames after Play the map music is still crossfading in when the second exit asks
        // for the title again.
        Run("tap ExitToTitleButton", "frames 100", "tap PlayButton", "frames 10", "tap ExitToTitleButton", "frames 60");
        Assert.True(Playing("TitleMusic"));
    }

    [Fact]
    public void ThePhonesOwnMusicSilencesTheGamesUntilItStops()
    {
        Run("frames 100");
        try
        {
            Run("othermusic on", "frames 30");
            Assert.False(Playing("TitleMusic"));
        }
        finally
        {
            // In a finally, so the phone's music is switched off even when the check inside fails.
            Run("othermusic off", "frames 30");
        }
        Assert.True(Playing("TitleMusic"));
    }

    [Fact]
    public void MusicFadesOutOverTheTimeAskedFor()
    {
        ToMap();
        // As a won or lost level stops the music.
        MusicPlayer.Instance.FadeOut(true, 0.25f);
        Run("frames 1");
        // One frame into a quarter-second fade the volume is still above half.
        Assert.True(MusicPlayer.Instance.ch1.volume > 0.5f);
        Run("frames 8");
        Assert.False(Playing("MapMusic"));
    }

    [Fact]
    public void NarrowWindowShowsTheSnappedPanelAndPausesUntilItWidens()
    {
        ToMap();
        Run("resize 480 800");
        Assert.True(Shown("SnappedPanel"));
        Assert.True(JALVANEX.Global.Time.IsPaused());
        // The map keeps its 16:9, with bands above and below.
        Rect view = GameObject.Find("MainUI/Camera").GetComponent<Camera>().pixelRect;
        Assert.Equal(480f, view.width, 1);
        // A 480-wide window at 16:9 gives a height of 480 × 9 / 16 = 270.
        Assert.Equal(270f, view.height, 1);
        Run("resize 1200 720");
        Assert.False(Shown("SnappedPanel"));
        Assert.False(JALVANEX.Global.Time.IsPaused());
    }

    [Fact]
    public void NarrowWindowOnTheTitleFitsTheTitleInIt()
    {
        Run("frames 100", "resize 400 720", "frames 1");
        // A width of 400 with a height of 300 is a 4:3 view.
        Assert.Equal(300f, GameObject.Find("TitleUI/Camera").GetComponent<Camera>().pixelRect.height, 1);
    }

    [Fact]
    public void WindowAlreadyNarrowWhenTheMenuLoadsLetsItLoad()
    {
        Run("frames 100", "tap FacebookNoThanksButton", "resize 480 800", "tap PlayButton", "frames 5");
        Assert.True(InGameViewModel.Exists());
        // The menu still loads while the game is paused, and the pause lifts once the window
        // widens.
        Assert.True(JALVANEX.Global.Time.IsPaused());
        Run("resize 1200 720");
        Assert.False(JALVANEX.Global.Time.IsPaused());
    }

    [Fact]
    public void MessagePanelAnswersItsCaller()
    {
        ToMap();
        // Each callback appends a word, so the final string shows which ran and in what order.
        string answer = "";
        PopupManager.Instance.ShowGenericMessagePanel("Title", "Text", () => answer += "ok ");
        Run("frames 10");
        Assert.Equal("Text", GameObject.Find("MessageText").GetComponent<UILabel>().text);
        Assert.False(Shown("MessageYesButton"));
        Run("tap MessageOkButton", "frames 10");
        Assert.False(Shown("GenericMessagePanel"));
        PopupManager.Instance.ShowGenericMessagePanelYesNo("Title", "Sure?", () => answer += "yes ", () => answer += "no ");
        Run("frames 10");
        Assert.False(Shown("MessageOkButton"));
        Run("tap MessageNoButton", "frames 10");
        // Yes was never tapped, so its callback never added to the answer.
        Assert.Equal("ok no ", answer);
        Assert.False(Shown("ScreenDim"));
    }

    [Fact]
    public void BackOnAMessageClosesItAndNotThePanelUnderIt()
    {
        ToMap();
        Run("tap LivesButton", "frames 10");
        PopupManager.Instance.ShowGenericMessagePanel("Title", "Text");
        Run("frames 10", "back", "frames 10");
        Assert.False(Shown("GenericMessagePanel"));
        Assert.True(Shown("LivesPanel"));
    }

    [Fact]
    public void HelpTurnsItsPagesAndItsSupportButtonOpensTheSupportPage()
    {
        ToMap();
        Run("tap SettingsButton", "frames 20", "tap HelpButton", "frames 10", "tap HelpNextButton", "frames 40");
        Assert.Equal(0f, GameObject.Find("HelpPage2").transform.localPosition.x);
        // The shown page rests at x 0 and the page before it has moved off to -2000.
        Assert.Equal(-2000f, GameObject.Find("HelpPage1").transform.localPosition.x);
        Run("tap HelpNextButton", "frames 40");
        Assert.Equal(0f, GameObject.Find("HelpPage3").transform.localPosition.x);
        Assert.False(Shown("HelpNextButton"));
        Run("tap HelpSupportButton");
        Assert.Contains("http://go.microsoft.com/fwlink/?LinkId=335795 ", Application.OpenedURLs);
    }

    [Fact]
    public void ALevelsFileThatFailsItsCheckLoadsNoLevelsAndTheMapStillOpens()
    {
        string levels = Path.Combine(DataPath, "Resources", "Levels");
        Directory.CreateDirectory(levels);
        // A copy of the shipped levels file with one entry's value changed, so that its check
        // fails.
        File.WriteAllText(Path.Combine(levels, "levels.txt"), File.ReadAllText(Path.Combine(Resources.FolderPath, "Levels", "levels.txt")).Replace("Level08,80", "Level08,90"));
        // Unloaded before and after, so neither the copy nor the shipped file is served from the
        // cache to the wrong run.
        Resources.UnloadAsset(Resources.Load("Levels/levels"));
        // Points resources at the Resources folder under the data path, where the copy was
        // written.
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", Path.GetDirectoryName(levels));
        try
        {
            Launch();
            ToMap();
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", null);
            Resources.UnloadAsset(Resources.Load("Levels/levels"));
        }
        Assert.Equal(0, Main.LevelsInfo.NumLevels);
        Assert.True(Shown("Map"));
        Assert.False(Shown("Level1"));
    }

    /// <summary>Whether the level's node shows it open.</summary>
    private static bool Open(string level)
    {
        // An open level enables the sprite on its node's Open child.
        return GameObject.Find(level + "/Open").GetComponent<UISprite>().enabled;
    }
}
