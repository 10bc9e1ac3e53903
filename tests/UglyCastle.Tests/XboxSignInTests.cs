/*
 * Checks Xbox Live sign-in through RRGXBoxLiveBridge and its effect on the player profile. Every
 * bridge and player event is logged as text in m_events. The message box answers and the launched
 * task log are cleared, so each test queues its own answers. Queued sign-in answers make a sign-in
 * fail or cancel; with none queued, a sign-in succeeds. Each test checks the resulting status,
 * events and save files, and that the UI block is released.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;
using UnityEngine;
using WindowsPhone.Xbox;
using Xunit;

public class XboxSignInTests : XboxLiveTest
{
    private readonly List<string> m_events = new List<string>();
    /// <summary>
    /// Kept in fields because Dispose must remove these very delegates from the player's static
    /// events.
    /// </summary>
    private readonly System.Action m_changed;
    private readonly System.Action m_takenOver;

    public XboxSignInTests()
    {
        RRGXBoxLiveBridge.OnSigninSuccess += (tag, hash) => m_events.Add("in " + tag + " " + hash);
        RRGXBoxLiveBridge.OnSigninFail += err => m_events.Add("failed " + err);
        RRGXBoxLiveBridge.OnSignoutFail += err => m_events.Add("sign-out failed " + err);
        m_changed = () => m_events.Add("changed " + JALVANEXPlayer.Instance.PID);
        m_takenOver = () => m_events.Add("taken over " + JALVANEXPlayer.Instance.PID);
        JALVANEXPlayer.OnPlayerChanged += m_changed;
        JALVANEXPlayer.OnPlayerTakenOver += m_takenOver;
        LaunchedTasks.Log.Clear();
        MessageBox.Answers.Clear();
    }

    public override void Dispose()
    {
        JALVANEXPlayer.OnPlayerChanged -= m_changed;
        JALVANEXPlayer.OnPlayerTakenOver -= m_takenOver;
        MessageBox.Answers.Clear();
        base.Dispose();
    }

    private string SaveFile(string pid)
    {
        // Each profile is saved as its id plus .data in the data folder, so the tests can see
        // which profiles exist.
        return Path.Combine(DataPath, pid + ".data");
    }

    /// <summary>A saved profile with some progress, as the game leaves it.</summary>
    private static JALVANEXPlayer SavedPlayer(string pid, int stars, bool bXBL)
    {
        // This is the single player singleton, so calling the helper twice leaves the second
        // profile current and returns the same object both times.
        JALVANEXPlayer player = JALVANEXPlayer.Instance;
        player.CreateNewPlayer(pid, false);
        player.PlayerExtra["stars"].SetValue(stars);
        if (bXBL)
        {
            player.PlayerData["XBL"].SetValue(1);
        }
        player.SaveData();
        return player;
    }

    [Fact]
    public void SignInGivesTheGamertagAndSaltedXuidHashAndReleasesTheUI()
    {
        SignIn();
        Assert.Equal(RRGXBoxLiveBridge.eSigninState.SignedIn, Bridge.Status);
        Assert.Equal("Test Gamer", Bridge.GamerTag);
        Assert.Equal(HashOf(GamerXuid), Bridge.HashedXUID);
        Assert.Equal(new[] { "in Test Gamer " + HashOf(GamerXuid) }, m_events);
        // Zero shows that the sign-in released the UI block.
        Assert.Equal(0, JALVANEXMetroBridge._bMetroBlockUI);
    }

    [Fact]
    public void AFirstSignInTakesOverTheLocalProfile()
    {
        // With OnXBLogIn hooked, signing in acts on the current profile.
        RRGXBoxLiveBridge.OnSigninSuccess += JALVANEXPlayer.Instance.OnXBLogIn;
        JALVANEXPlayer player = SavedPlayer("0", 7, false);
        SignIn();
        Assert.Equal(HashOf(GamerXuid), player.PID);
        Assert.Equal(7, player.PlayerExtra["stars"].AsInt());
        Assert.True(player.PlayerData["XBL"].AsBool());
        Assert.Contains("taken over " + HashOf(GamerXuid), m_events);
        // The local save is moved to the gamer's id: a file now exists for the salted xuid hash,
        // and the one for "0" is gone.
        Assert.True(File.Exists(SaveFile(HashOf(GamerXuid))));
        Assert.False(File.Exists(SaveFile("0")));
        Assert.Equal(0, JALVANEXMetroBridge._bMetroBlockUI);
        // Loading the renamed profile raises OnPlayerChanged with the new id.
        player.LoadPlayer(HashOf(GamerXuid), null);
        Assert.Contains("changed " + HashOf(GamerXuid), m_events);
    }

    [Fact]
    public void AGamerWithASaveOnThePhoneIsSwitchedToIt()
    {
        RRGXBoxLiveBridge.OnSigninSuccess += JALVANEXPlayer.Instance.OnXBLogIn;
        // The gamer's own save is written first and carries the XBL flag. Profile "0" is written
        // last, so it is current when sign-in starts.
        SavedPlayer(HashOf(GamerXuid), 3, true);
        JALVANEXPlayer player = SavedPlayer("0", 9, false);
        // Whatever the setup logged is dropped, so the list holds only what sign-in raises.
        m_events.Clear();
        SignIn();
        Assert.Equal(HashOf(GamerXuid), player.PID);
        Assert.Equal(3, player.PlayerExtra["stars"].AsInt());
        // A gamer with an existing save is switched to it: there is a change event and no
        // takeover.
        Assert.Equal(new[] { "in Test Gamer " + HashOf(GamerXuid), "changed " + HashOf(GamerXuid) }, m_events);
        Assert.False(File.Exists(SaveFile("0")));
        Assert.Equal(0, JALVANEXMetroBridge._bMetroBlockUI);
    }

    [Fact]
    public void ASaveBoundToXboxLiveSignsInAndFallsBackToTheLocalProfileWhenThatFails()
    {
        SavedPlayer("0", 9, false);
        // The gamer's profile, flagged XBL, is saved last, so loading the last player starts a
        // sign-in.
        JALVANEXPlayer player = SavedPlayer(HashOf(GamerXuid), 3, true);
        XboxLiveServer.SignInAnswers.Enqueue(SignInAnswer.Fail(ConnectionLost));
        player.LoadLastPlayer();
        Assert.Equal(RRGXBoxLiveBridge.eSigninState.SigningIn, Bridge.Status);
        // The pumps let the queued failure arrive; the player then falls back to profile "0" and
        // records it as the last player.
        Pump(4);
        Assert.Equal("0", player.PID);
        Assert.Equal(9, player.PlayerExtra["stars"].AsInt());
        Assert.Equal("0", PlayerPrefs.GetString("lastPlayer"));
    }

    [Fact]
    public void SigningOutClearsTheGamerAndAllowsANewSignIn()
    {
        SignIn();
        // Fetching friends first gives the sign-out something to clear.
        Bridge.GetFriends();
        Pump();
        Bridge.SignOut();
        Pump();
        Assert.Equal(RRGXBoxLiveBridge.eSigninState.Offline, Bridge.Status);
        Assert.Equal("", Bridge.GamerTag);
        Assert.Null(Bridge.Profile);
        Assert.Null(Bridge.Friends);
        Assert.Null(Bridge.Achievements);
        Assert.Null(Bridge.Offers);
        // The bridge's static hooks for friends and achievements are cleared too, not only the
        // instance data.
        Assert.Null(RRGXBoxLiveBridge._GetFriends);
        Assert.Null(RRGXBoxLiveBridge._UnlockAchievement);

        SignIn();
        Assert.Equal(RRGXBoxLiveBridge.eSigninState.SignedIn, Bridge.Status);
        Assert.NotNull(Bridge.Profile);
    }

    [Fact]
    public void TheServiceSigningTheGamerOutSignsTheGameOut()
    {
        SignIn();
        // With 0 here, unlike ConnectionLost in the next test, the service sign-out leaves the
        // game offline, as if it had signed out itself.
        XboxLiveServer.SignOutUser(0);
        Assert.Equal(RRGXBoxLiveBridge.eSigninState.Offline, Bridge.Status);
        Assert.Null(Bridge.Profile);
        Assert.Null(RRGXBoxLiveBridge._UnlockAchievement);
    }

    [Fact]
    public void AServiceSignOutWithAnErrorIsReportedAsASignOutFailure()
    {
        SignIn();
        m_events.Clear();
        XboxLiveServer.SignOutUser(ConnectionLost);
        Assert.Equal(new[] { "sign-out failed The connection to Xbox was lost." }, m_events);
    }

    [Fact]
    public void TheProfileAndGamerPictureAreDelivered()
    {
        byte[] png = new byte[24];
        png[0] = 0x89;
        png[1] = (byte)'P';
        png[2] = (byte)'N';
        png[3] = (byte)'G';
        // The same minimal image header as in the texture tests, 6 wide, which the last assertion
        // reads back.
        png[19] = 6;
        png[23] = 1;
        string picture = Path.Combine(Directory.CreateDirectory(DataPath).FullName, "avatar.png");
        File.WriteAllBytes(picture, png);
        // The settings file shipped with the tests is copied into the data folder, with a
        // gamerscore, bio and avatar address put in place of its zero gamerscore.
        string settings = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Settings", "xboxlive.txt"));
        File.WriteAllText(Path.Combine(DataPath, "xboxlive.txt"), settings.Replace("gamerscore=0", "gamerscore=100\nbio=Builds castles\navatar=" + new System.Uri(picture).AbsoluteUri));
        GameObject go = new GameObject("gamerpic");
        MeshRenderer rend = go.AddComponent<MeshRenderer>();
        rend.sharedMaterial = new Material(Shader.Find("Diffuse"));
        go.AddComponent<WWWTexture>();
        // With this component and a WWWTexture on the renderer's object, the avatar ends up as the
        // material's main texture.
        go.AddComponent<RRGXBoxLiveProfilePic>();

        SignIn();
        RRGXBoxLiveBridge.UserProfile profile = Bridge.Profile;
        Assert.Equal("Test Gamer : Builds castles||Test Gamer", profile.ToString());
        Assert.Equal(100, profile.Gamerscore);
        Assert.Equal(HashOf(GamerXuid), profile.HashedXuid);
        Assert.True(profile.HasAvatar);
        LocalServer.FramesUntil(() => rend.material.mainTexture != null);
        Assert.Equal(6, rend.material.mainTexture.width);
    }

    [Fact]
    public void FriendsComeWithSaltedHashesAndAFailedFetchGivesNone()
    {
        SignIn();
        Bridge.GetFriends();
        Pump();
        // Friend hashes are salted the same way as the gamer's own, through HashOf of each
        // friend's xuid.
        Assert.Equal(new[] { "Brick Layer " + HashOf(2533274800000002), "Tower Keeper " + HashOf(2533274800000003) }, Bridge.Friends.Select(f => f.Gamertag + " " + f.HashedXuid));

        // After the connection is lost, a new fetch sets the friends list to null rather than
        // keeping the old one.
        XboxLiveServer.SignOutUser(ConnectionLost);
        Bridge.GetFriends();
        Pump();
        Assert.Null(Bridge.Friends);
    }

    [Fact]
    public void ACancelledSignInIsReportedAndReleasesTheUI()
    {
        XboxLiveServer.SignInAnswers.Enqueue(SignInAnswer.Cancel);
        SignIn();
        Assert.Equal(new[] { "failed The system was busy. Try again later." }, m_events);
        Assert.Equal(0, JALVANEXMetroBridge._bMetroBlockUI);
    }

    [Fact]
    public void AFailedSignInIsAnErrorThatASecondSignInRecoversFrom()
    {
        // The queued failure code turns into Error status and a readable message. With the queue
        // then empty, the second sign-in succeeds.
        XboxLiveServer.SignInAnswers.Enqueue(SignInAnswer.Fail(unchecked((int)0x82BC000A)));
        SignIn();
        Assert.Equal(RRGXBoxLiveBridge.eSigninState.Error, Bridge.Status);
        Assert.Equal(new[] { "failed Xbox isn't available right now. Try again later." }, m_events);
        Assert.Equal(0, JALVANEXMetroBridge._bMetroBlockUI);

        SignIn();
        Assert.Equal(RRGXBoxLiveBridge.eSigninState.SignedIn, Bridge.Status);
    }

    [Fact]
    public void AnUpdateRequiredSignInOffersTheStorePageAndFailsEitherWay()
    {
        // Both sign-ins fail with the same code. The dialog answers are used in order: Cancel for
        // the first and OK for the second.
        XboxLiveServer.SignInAnswers.Enqueue(SignInAnswer.Fail(unchecked((int)0x82BC0012)));
        XboxLiveServer.SignInAnswers.Enqueue(SignInAnswer.Fail(unchecked((int)0x82BC0012)));
        MessageBox.Answers.Enqueue(MessageBoxResult.Cancel);
        MessageBox.Answers.Enqueue(MessageBoxResult.OK);
        SignIn();
        // Cancel launches nothing, while OK opens the store's detail page for this app, and both
        // attempts still report the failure.
        Assert.Empty(LaunchedTasks.Log);
        SignIn();
        Assert.Equal(new[] { "MarketplaceDetailTask: this app (Applications)" }, LaunchedTasks.Log);
        string failed = "failed This game is connected to the wrong Xbox environment.";
        Assert.Equal(new[] { failed, failed }, m_events);
        Assert.Equal(RRGXBoxLiveBridge.eSigninState.Error, Bridge.Status);
    }
}
