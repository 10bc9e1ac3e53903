using System.IO;
using System.Linq;
using Microsoft.Phone.Net.NetworkInformation;
using UnityEngine;
using WindowsPhone.Web;
using WindowsPhone.Xbox;
using XBLivePlugin;
using Xunit;

/// <summary>What the social tests start from.</summary>
public static class SocialStart
{
    /// <summary>
    /// Xbox Live for the next start, as a new process finds it: an earlier test's gamer is signed
    /// out. Unless asked to sign in, the gamer cancels the sign-in that the game starts by itself, so
    /// that the online parts rest on Facebook, whose stand-ins answer within frames (Xbox Live answers
    /// in real time).
    /// </summary>
    public static void Xbox(bool signIn)
    {
        XboxLiveServer.ResetForTest();
        if (!signIn)
        {
            XboxLiveServer.SignInAnswers.Enqueue(SignInAnswer.Cancel);
        }
        if (LivePlugin.Instance != null)
        {
            typeof(LivePlugin).GetField("player", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(LivePlugin.Instance, null);
        }
    }
}

/// <summary>
/// The online and social jobs from the start, with Facebook, its Graph, the game's server and Xbox
/// Live answered by their stand-ins on this machine (the test user of facebook_user.txt, whose
/// friends' profiles and scores the server holds already).
/// </summary>
public class SocialTests : GameStartTest
{
    public SocialTests()
    {
        Relaunch();
    }

    /// <summary>The game started again, as a new process, without Xbox Live unless asked.</summary>
    private void Relaunch(bool xbox = false)
    {
        ForgetHooks();
        SocialStart.Xbox(xbox);
        Launch();
    }

    public override void Dispose()
    {
        DeviceNetworkInformation.FlightMode = false;
        FacebookSignInPage.Answers.Clear();
        base.Dispose();
    }

    /// <summary>From the first launch to the map, accepting the title's Facebook offer.</summary>
    private static void SignedInToMap()
    {
        Run("frames 100", "tap FacebookOKButton", "frames 5", "tap PlayButton", "frames 5");
    }

    private static string Text(string path)
    {
        return GameObject.Find(path).GetComponent<UILabel>().text;
    }

    private string[] DataLines(string file)
    {
        return File.ReadAllLines(Path.Combine(DataPath, file));
    }

    [Fact]
    public void TheTitlesFacebookOfferSignsInClosesAndIsNotMadeAgain()
    {
        Run("frames 100", "tap FacebookOKButton", "frames 10");
        Assert.False(Shown("FacebookPanel"));
        Assert.True(Shown("PlayButton"));
        Assert.True(JALVANEX_SocialControl.Instance.m_context.IsFBSignedIn);
        Assert.Equal("Test User", JALVANEXFacebook.Instance.CurrentUser.m_name);
        Relaunch();
        Run("frames 100");
        Assert.False(Shown("FacebookPanel"));
        Assert.True(Shown("PlayButton"));
    }

    [Fact]
    public void DecliningEverySignInPlaysOnAsTheLocalPlayer()
    {
        Run("frames 100", "tap FacebookNoThanksButton");
        Assert.Equal("0", JALVANEXPlayer.Instance.PID);
    }

    /// <summary>As on the phone: Xbox Live signs in and finds its cloud profile before Facebook; then to the map.</summary>
    private void XboxThenFacebookToMap()
    {
        Relaunch(true);
        Run("frames 100");
        for (int i = 0; i < 200 && UCOnlinePlayer.Instance.CurrentPlayer == null; i++)
        {
            System.Threading.Thread.Sleep(10);
            Run("frames 1");
        }
        Run("tap FacebookOKButton", "frames 5", "tap PlayButton", "frames 5");
    }

    [Fact]
    public void FriendsPortraitsStandOnTheMapAtTheirFurthestLevels()
    {
        XboxThenFacebookToMap();
        // Two friends stopped at level 2: the better score shows.
        Assert.Equal("Brick Layer", Text("Level2/Friend2/FriendName"));
        Assert.Equal("150", Text("Level2/Friend2/FriendScore"));
        Assert.Equal(50, GameObject.Find("Level2/Friend2").GetComponent<UITexture>().mainTexture.width);
        Assert.Equal("Moat Digger", Text("Level5/Friend5/FriendName"));
        Assert.False(Shown("Level1/Friend1/FriendName"));
    }

    [Fact]
    public void TheLevelPopupShowsTheTopFiveAndABeatenScoreJoinsIt()
    {
        SignedInToMap();
        Run("tap Level1", "frames 5");
        Assert.Equal(new[] { "Tower Keeper", "Brick Layer", "Moat Digger", "Wall Mason" },
            Enumerable.Range(1, 4).Select(i => Text("Score" + i + "/ScoreName")));
        Assert.False(Shown("Score5/ScoreName"));
        // As the level reports a win.
        LevelsManager.Instance.ReportBeatCurrentLevel(300);
        Run("frames 3");
        Assert.Equal("Test User", Text("Score1/ScoreName"));
        Assert.Equal("300", Text("Score1/ScorePoints"));
        Assert.True(GameObject.Find("Score1/ScoreIsMe").GetComponent<UISprite>().enabled);
        Assert.Equal("Wall Mason", Text("Score5/ScoreName"));
        // Beaten again: the player's best, once.
        LevelsManager.Instance.ReportBeatCurrentLevel(400);
        Run("frames 3");
        Assert.Equal("400", Text("Score1/ScorePoints"));
        Assert.Equal("Tower Keeper", Text("Score2/ScoreName"));
    }

    [Fact]
    public void TheGamerWithoutAPictureTakingATopFiveRowClearsTheFriendsPictureThere()
    {
        XboxThenFacebookToMap();
        Run("tap Level1", "frames 5");
        LevelsManager.Instance.ReportBeatCurrentLevel(300);
        Run("frames 3");
        Assert.Null(GameObject.Find("Score1/ScorePicture").GetComponent<UITexture>().mainTexture);
    }

    [Fact]
    public void TheXboxLiveFirstLoginIsLoggedOnceNotAtEveryStart()
    {
        Relaunch(true);
        ToMap();
        Relaunch(true);
        ToMap();
        Assert.Single(DataLines(FlurryWP8SDK.Api.LogFile), line => line.Contains("Social.XBL1stLogin"));
    }

    [Fact]
    public void AGamersProfileFailingItsCheckIsNotTakenAndTheTitleOffersPlay()
    {
        Relaunch(true);
        ToMap();
        Main.LevelsInfo.P_MaxUnlockedLevel = 1;
        Run("frames 1");
        string file = Path.Combine(DataPath, JALVANEXPlayer.Instance.PID + ".data");
        System.Text.Encoding bytes = System.Text.Encoding.Latin1;
        File.WriteAllText(file, File.ReadAllText(file, bytes).Replace("\"maxUnlockedLevel\":\"1\"", "\"maxUnlockedLevel\":\"7\""), bytes);
        Relaunch(true);
        Run("frames 100");
        Assert.True(Shown("PlayButton"));
        Run("tap PlayButton", "frames 5");
        // The edit is not taken; the cloud profile gives the level back.
        Assert.Equal(1, Main.LevelsInfo.P_MaxUnlockedLevel);
    }

    [Fact]
    public void ProgressIsKeptOnTheCloudProfileAndRestoredOnAnotherPhone()
    {
        SignedInToMap();
        Run("tap Level1", "frames 5");
        LevelsManager.Instance.ReportBeatCurrentLevel(300);
        Run("frames 2");
        UCOnlinePlayer.Player me = UCOnlinePlayer.Instance.CurrentPlayer;
        Assert.Equal("100000000000001", me.fbid);
        Assert.Equal(1, me.nextLevel);
        Assert.Equal(300, me.lastLevelScore);

        // Another phone: a data folder of its own; the same game server and Facebook.
        string phone = Path.Combine(DataPath, "phone2");
        Directory.CreateDirectory(Path.Combine(phone, "azure"));
        foreach (string file in Directory.GetFiles(DataPath, "facebook_*").Concat(Directory.GetFiles(Path.Combine(DataPath, "azure"))))
        {
            File.Copy(file, Path.Combine(phone, Path.GetRelativePath(DataPath, file)));
        }
        System.Environment.SetEnvironmentVariable("UNITY_DATA_PATH", phone);
        Relaunch();
        SignedInToMap();
        Assert.Equal(1, Main.LevelsInfo.P_MaxUnlockedLevel);
        Assert.Equal(300, Main.LevelsInfo.LevelCollection.GetItem(0).P_Score);
    }

    [Fact]
    public void MessagesListFriendsRequestsAndAcceptingThemGivesAndAnswers()
    {
        SignedInToMap();
        UC_PlayerManager.Instance.m_context.LoseLife();
        int charges = BoostRegistry.Instance.GetBoost(BoostContext.eBoostType.BLOCK_SUPPORT).Charges;
        Run("tap MessagesButton", "frames 5");
        Assert.Equal("Help Tower Keeper by sending a free life!", Text("Message5/MessageText"));
        Assert.Equal(50, GameObject.Find("Message5/MessagePicture").GetComponent<UITexture>().mainTexture.width);
        Run("tap MessagesSelectAllButton", "tap MessagesAcceptButton", "frames 5");
        Assert.False(Shown("MessagesPanel"));
        Assert.Equal(PlayerContext.kMaxLives, UC_PlayerManager.Instance.m_context.Lives);
        Assert.Equal(charges + 3, BoostRegistry.Instance.GetBoost(BoostContext.eBoostType.BLOCK_SUPPORT).Charges);
        // The friend who asked gets a life back; the requests are gone from Facebook.
        Assert.Contains("Test User\t100000000000003\tReceiveLife", DataLines("facebook_requests.txt").Last());
        Assert.All(DataLines("facebook_requests.txt").Take(6), r => Assert.EndsWith("\tdeleted", r));

        // Asking for lives sends the request to the friends the player picks (all of them here).
        Run("tap LivesButton", "tap AskFriendsButton", "frames 5");
        Assert.Equal(4, DataLines("facebook_requests.txt").Count(r => r.Contains("\tAskForLife\t") && r.Contains("\tTest User\t")));
    }

    [Fact]
    public void DeletingTheRequestsOfATypeTakesThemOffTheMessages()
    {
        SignedInToMap();
        EZData.Collection<UCRequests.RequestContext> messages = UCRequests.Instance.m_context.ActiveRequests;
        Assert.Equal(6, messages.Count);
        UCRequests.Instance.DeleteFBRequests(UCRequests.eRequestType.ReceiveUnblock);
        Assert.Equal(3, messages.Count);
    }

    [Fact]
    public void LevelResultsAndUnlocksArePostedToTheWall()
    {
        SignedInToMap();
        Main.LevelsInfo.P_MaxUnlockedLevel = 3;
        // The fourth level played and won, as its scripts report it; it unlocks the plank.
        Run("tap Level4", "frames 10", "tap LevelPlayButton", "frames 2");
        UIRootManager.Instance.SetActiveUIRoot("HUD");
        for (int i = 0; i < 600 && JALVANEX.Global.Time.IsPaused(); i++)
        {
            Run("frames 1");
        }
        InGameViewModel.Instance.Context.ScoreInfo.Score = 300;
        LevelsManager.Instance.ReportBeatCurrentLevel(300);
        Main.m_LevelEndedDelegate();
        Assert.StartsWith("100000000000001\tTest User\tUgly Castle - level 4\tGot 3 stars with a 300 point castle!\t", DataLines("facebook_feed.txt")[0]);
        for (int i = 0; i < 300 && !Shown("UnlockNextButton"); i++)
        {
            Run("frames 1");
        }
        Assert.Contains("\tUnlocked plank!\t", DataLines("facebook_feed.txt").Last());
    }

    [Fact]
    public void TheLeaderboardsSignInStatusFollowsTheSignIns()
    {
        ToMap();
        Run("tap LeaderboardsButton", "frames 2");
        Assert.True(Shown("LeaderboardFacebookButton"));
        Assert.True(Shown("LeaderboardXboxButton"));
        Assert.True(Shown("SignedOut"));
        Run("tap LeaderboardFacebookButton", "frames 5");
        Assert.False(Shown("LeaderboardFacebookButton"));
        Assert.True(Shown("OverallScoresButton"));
    }

    [Fact]
    public void LevelResultsEarnAnAchievementAndTheOverallScoreOnXboxLive()
    {
        Relaunch(true);
        UC_GameInfo.achievement_BuddingBuilder.ResetValue();
        Run("frames 100", "tap FacebookNoThanksButton", "tap PlayButton", "frames 5");
        // Ten stars: three in each of the first four levels.
        for (int i = 1; i <= 4; i++)
        {
            Run("tap Level" + i, "frames 2");
            LevelsManager.Instance.ReportBeatCurrentLevel(300);
            Run("tap LevelCloseButton", "frames 2");
        }
        Assert.True(UC_GameInfo.achievement_BuddingBuilder.IsUnlocked());
        // Xbox Live answers in real time.
        string earned = Path.Combine(DataPath, "xboxlive", "achievements.txt");
        for (int i = 0; i < 200 && !File.Exists(earned); i++)
        {
            System.Threading.Thread.Sleep(10);
            Run("frames 1");
        }
        Assert.StartsWith("2533274800000001\t1\t", File.ReadAllLines(earned).Single());
        // The overall board keeps the four levels' total.
        Assert.Equal("2533274800000001\tTest Gamer\t1200", DataLines("xboxlive/leaderboard_1.txt").Single());
    }

    [Fact]
    public void OfflineTheOnlinePartsSaySoAndTheGamePlaysOn()
    {
        DeviceNetworkInformation.FlightMode = true;
        Run("frames 100", "tap FacebookOKButton", "frames 5");
        Assert.False(JALVANEXFacebook.Instance.IsLoggedIn());
        Run("tap FacebookNoThanksButton", "tap PlayButton", "frames 5");
        Assert.True(Shown("Level1"));
        // The leaderboards say there is no connection instead of opening.
        Run("tap LeaderboardsButton", "frames 2");
        Assert.False(Shown("LeaderboardsPanel"));
        Run("tap Level1", "frames 10", "tap LevelPlayButton", "frames 5");
        Assert.Equal("Level01", Application.loadedLevelName);
    }

    [Fact]
    public void OfflineBackClosesTheRequestsDialogsPageAndTheGamePlaysOn()
    {
        DeviceNetworkInformation.FlightMode = true;
        ToMap();
        Run("tap LivesButton", "frames 10", "tap AskFriendsButton", "frames 10", "screen", "down 100 100");
        Assert.Null(UglyCastle.Program.Page);
        Assert.True(UglyCastle.Program.Run("back"));
        Run("frames 5", "tap LivesCloseButton", "frames 10", "tap Level1", "frames 10");
        Assert.NotNull(UglyCastle.Program.Page);
        Assert.True(Shown("LevelInfoPanel"));
    }
}
