/*
 * End-to-end tests that launch the whole game and play levels through taps, key presses and frame
 * steps. They check the banner flag, the video ad state, boost charges, log files on disk and the
 * Start tile. A/B values land in statics, so the constructor saves UC_AdsCfg's private static int
 * fields and Dispose writes them back, along with the rewarded flag, the cached language texts and
 * the QA setting. Console output is captured so message boxes, printed as "[MessageBox] title:
 * text" lines, can be asserted.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Shell;
using UglyCastle;
using UnityEngine;
using Xunit;

/// <summary>
/// The ad units, the rewarded and interstitial videos, analytics, the Start tile and the QA keys,
/// from the start as a player reaches them. A/B values come as the analytics service's resources.
/// </summary>
public class AdTests : GameStartTest
{
    /// <summary>
    /// Found by reflection. Dispose writes each value back by index, so the order here must match
    /// m_adsCfgValues.
    /// </summary>
    private readonly FieldInfo[] m_adsCfg = typeof(UC_AdsCfg).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.FieldType == typeof(int)).ToArray();
    private readonly object[] m_adsCfgValues;
    private readonly StringWriter m_output = new StringWriter();
    private readonly TextWriter m_console = Console.Out;

    public AdTests()
    {
        // The A/B values a test receives stay in these statics: they go back after it.
        m_adsCfgValues = m_adsCfg.Select(f => f.GetValue(null)).ToArray();
        // Console output goes into m_output until Dispose restores m_console.
        Console.SetOut(m_output);
    }

    public override void Dispose()
    {
        Console.SetOut(m_console);
        for (int i = 0; i < m_adsCfg.Length; i++)
        {
            m_adsCfg[i].SetValue(null, m_adsCfgValues[i]);
        }
        // Language's private static ms_strings is set to null so that texts loaded during this
        // test, including A/B replacements, are not kept for the next test.
        UC_AdsCfg.bIsVidRewarded = false;
        typeof(Language).GetField("ms_strings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Removing the qa setting means later launches start without the QA keys.
        IsolatedStorageSettings.ApplicationSettings.Remove("qa");
        base.Dispose();
    }

    /// <summary>Starts the game afresh with the A/B values the analytics service holds, and goes to the map.</summary>
    private void StartWith(string abValues)
    {
        // As in a new process, nobody is signed in to Xbox Live yet.
        WindowsPhone.Xbox.XboxLiveServer.ResetForTest();
        // LivePlugin's private player field is cleared by reflection, to match the Xbox Live reset
        // above.
        typeof(XBLivePlugin.LivePlugin).GetField("player", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(XBLivePlugin.LivePlugin.Instance, null);
        Directory.CreateDirectory(DataPath);
        // The A/B resources are read from swrve_resources.json in DataPath, so the file must be
        // written before Launch.
        File.WriteAllText(Path.Combine(DataPath, "swrve_resources.json"), abValues);
        Launch();
        ToMap();
    }

    /// <summary>The level is lost and the player gives up on keeping it.</summary>
    private static void FailAndGiveUp()
    {
        FailBase.ExternalLose();
        Run("frames 30", "tap GiveUpButton", "frames 30");
    }

    private static bool Banner
    {
        get { return Program.Page.BannerAskedFor; }
    }

    private static bool VideoPlays
    {
        get { return Program.Page.VideoAd.State == InterstitialAdState.Showing; }
    }

    private static int Charges
    {
        // Sums charges over every registered boost, so a grant to any one boost shows as +1.
        get { return BoostRegistry.Instance.m_boosts.Sum(b => BoostRegistry.Instance.GetBoost(b).Charges); }
    }

    private string Log(string name)
    {
        return File.ReadAllText(Path.Combine(DataPath, name));
    }

    [Fact]
    public void TheBannerIsAskedForOnThePopupsPauseAndEndOfLevelOnceTheSetLevelIsPassed()
    {
        // With minLevelForAds at 1, the first level's info panel asks for no banner. Once level 0
        // is won, the end-of-level panel, the next info panel and the pause screen all ask for
        // one, and closing them stops the asking.
        StartWith("{\"AdCfg\":{\"minLevelForAds\":\"1\"}}");
        Run("tap Level1", "frames 10");
        Assert.True(Shown("LevelInfoPanel"));
        Assert.False(Banner);
        Run("tap LevelCloseButton", "frames 10");
        Play(0);
        Win(0);
        Run("frames 60");
        Assert.True(Shown("EOGPanel"));
        Assert.True(Banner);
        // The ad service has no banner: the slot stays empty.
        Assert.Equal(System.Windows.Visibility.Collapsed, Program.Page.BannerAd.Visibility);
        Run("tap EOGNextButton", "frames 90");
        Assert.True(Shown("LevelInfoPanel"));
        Assert.True(Banner);
        Run("tap LevelCloseButton", "frames 10");
        Assert.False(Banner);
        Play(1);
        Run("tap PauseButton");
        Assert.True(Banner);
        Run("tap ResumeButton", "frames 15");
        Assert.False(Banner);
    }

    [Fact]
    public void AFailedLevelPlaysARewardedVideoThatGrantsABoostChargeWhenWatchedToTheEnd()
    {
        StartWith("{\"AdCfg\":{\"minLevelForAds\":\"0\"}}");
        BoostRegistry.Instance.GetBoost(BoostContext.eBoostType.BLOCK_GHOST).Unlock();
        BoostRegistry.Instance.GetBoost(BoostContext.eBoostType.SLOW_MO).Unlock();
        // The second level: a failure of the first, an apprentice level, restarts it at once.
        ViewModel.Instance.Context.LevelsInfo.P_MaxUnlockedLevel = 1;
        Play(1);
        FailAndGiveUp();
        // Charges are read after the failure, so the +1 checked later can only come from the
        // watched video.
        int charges = Charges;
        Assert.True(Shown("RetryPanel"));
        Assert.True(VideoPlays);
        // 450 frames let the video run to its end. By then the game is unpaused and one charge has
        // been granted.
        Run("frames 450");
        Assert.False(VideoPlays);
        Assert.False(JALVANEX.Global.Time.IsPaused());
        Assert.Equal(charges + 1, Charges);
        Assert.Contains("[MessageBox] You've earned a Boost!: +1 ", m_output.ToString());
    }

    [Fact]
    public void ARewardedVideoCutShortGrantsNothingAndNoOtherIsOfferedThatDay()
    {
        StartWith("{\"AdCfg\":{\"minLevelForAds\":\"0\",\"VidminUnlocked\":\"0\"}}");
        int charges = Charges;
        // The second level: a failure of the first, an apprentice level, restarts it at once.
        ViewModel.Instance.Context.LevelsInfo.P_MaxUnlockedLevel = 1;
        Play(1);
        FailAndGiveUp();
        Assert.True(VideoPlays);
        // The back key, 60 frames in, stops the video before its end.
        Run("frames 60", "back");
        Assert.False(VideoPlays);
        Assert.True(Shown("RetryPanel"));
        Run("frames 2");
        Assert.Equal(charges, Charges);
        Assert.Contains("[MessageBox] Sorry, something went wrong and no video was found.", m_output.ToString());

        // On the same day, a second failure brings the retry panel without any video.
        Run("tap RetryButton", "frames 30", "tap LevelPlayButton", "frames 5");
        FailAndGiveUp();
        Assert.True(Shown("RetryPanel"));
        Assert.False(VideoPlays);
    }

    [Fact]
    public void TheInterstitialVideoPlaysAtTheEndOfALevelAsOftenAsItsSkipCountSays()
    {
        // With a skip count of 1, the first level end plays no video and the second one does.
        StartWith("{\"AdCfg\":{\"minLevelForAds\":\"0\",\"InterstitialVid_skip\":\"1\"}}");
        Play(0);
        Win(0);
        Run("frames 20");
        Assert.False(VideoPlays);
        Run("frames 40", "tap EOGMapButton", "frames 10");
        Play(0);
        Run("frames 20");
        Win(0);
        Run("frames 20");
        Assert.True(VideoPlays);
        Run("back", "frames 2");
        Assert.False(VideoPlays);
        // Not a rewarded video: its result says nothing.
        Assert.DoesNotContain("[MessageBox]", m_output.ToString());
    }

    [Fact]
    public void AnalyticsReachTheLogsWithTheirDefaultParametersAndABTextsReplaceTheGamesOwn()
    {
        // textKeys maps the game's own text to a replacement, so the tile's back text ends in
        // "Level 1 built!" instead of "You've completed Level 1!".
        StartWith("{\"textKeys\":{\"You've completed Level {0}!\":\"Level {0} built!\"}}");
        Play(0);
        FailAndGiveUp();
        // A retry and then a win give two plays, one fail and one finish, which are the counts the
        // swrve log is checked for.
        Run("tap RetryButton", "frames 30", "tap LevelPlayButton", "frames 5");
        Win(0);
        Run("frames 1");
        Program.Close();

        string flurry = Log(FlurryWP8SDK.Api.LogFile);
        Assert.Contains("StartSession YOUR_SESSION_KEY", flurry);
        Assert.Contains("LogEvent Social.XBL1stLogin level=Title", flurry);
        Assert.Contains("LogEvent Onboarding.FirstSession (timed) level=Title", flurry);
        Assert.Contains("LogEvent Game.LevelEnd_0 scene=Level01, result=fail, level=0, unlockedLevel=", flurry);
        Assert.Contains("LogEvent Game.LevelEnd_0 scene=Level01, score=0, stars=0, result=win, level=0, unlockedLevel=1", flurry);
        Assert.Contains("LogEvent Retention.LevelsInSession howmany=2", flurry);
        string swrve = Log("swrve_events.log");
        Assert.Contains("\"session_start\"", swrve);
        Assert.Contains("{\"Onboarding.FirstSessionPlays\":\"2\"}", swrve);
        Assert.Contains("{\"Onboarding.FirstSessionFails\":\"1\"}", swrve);
        Assert.Contains("{\"Onboarding.FirstSessionFins\":\"1\"}", swrve);
        Assert.EndsWith(" Level 1 built!", ShellTile.ActiveTiles.First().Shown.BackContent);
    }

    [Fact]
    public void OnceALevelsScoreIsStoredTheStartTileShowsTheProgressOverTheBaseTile()
    {
        // A new phone's tile: nothing set on it yet.
        ShellTile.ActiveTiles.First().Update(new FlipTileData { BackContent = "", WideBackContent = "", BackgroundImage = new Uri("", UriKind.Relative) });
        ToMap();
        Play(0);
        Win(0);
        Run("frames 1");
        FlipTileData tile = ShellTile.ActiveTiles.First().Shown;
        // Level index 0 is shown as "Level 1". Once its score is stored, the tile gets the square
        // image and the completion texts.
        Assert.Equal("ms-appx:///Assets/SquareTile.png", tile.BackgroundImage.OriginalString);
        Assert.EndsWith(" You've completed Level 1!", tile.BackContent);
        Assert.Equal("You've completed Level 1!  There's more castles to be built!", tile.WideBackContent);
    }

    [Fact]
    public void TheQAKeysWorkOnlyInAQABuild()
    {
        ToMap();
        PlayerContext player = UC_PlayerManager.Instance.m_context;
        // Without the qa setting, KeypadMinus leaves the 5 lives untouched.
        Run("key KeypadMinus");
        Assert.Equal(5, player.Lives);

        IsolatedStorageSettings.ApplicationSettings["qa"] = true;
        // The qa setting is read at launch, so the game is launched again before the keys are
        // tried.
        Launch();
        ToMap();
        player = UC_PlayerManager.Instance.m_context;
        Run("key KeypadMinus", "key KeypadMinus");
        Assert.Equal(3, player.Lives);
        // One KeypadPlus brings 3 lives back to 5, not just to 4.
        Run("key KeypadPlus");
        Assert.Equal(5, player.Lives);
        // U makes level 8 reachable and unlocks every boost. V starts the video ad.
        Run("key U", "tap Level8", "frames 10");
        Assert.True(Shown("LevelInfoPanel"));
        Assert.True(BoostRegistry.Instance.m_boosts.All(b => BoostRegistry.Instance.GetBoost(b).IsUnlocked));
        Run("key V", "frames 2");
        Assert.True(VideoPlays);
    }
}
