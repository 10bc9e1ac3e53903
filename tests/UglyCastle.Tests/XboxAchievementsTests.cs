/*
 * Checks how the Xbox Live bridge lists achievements, and how the game's achievement definitions
 * count progress, save it in the player's data and send finished ones once the list arrives. The
 * static definition list and the tracker singleton are cleared around each test.
 */
using System.Linq;
using Xunit;

public class XboxAchievementsTests : XboxLiveTest
{
    public XboxAchievementsTests()
    {
        // The game's own definitions, from a game started by an earlier test, are not this test's.
        JALVANEXAchievements.GetAchievements().Clear();
    }

    public override void Dispose()
    {
        // Definitions register themselves in a static list for good.
        JALVANEXAchievements.GetAchievements().Clear();
        Singleton<JALVANEXAchievementTracker>.StaticDestroy();
        base.Dispose();
    }

    /// <summary>The game's list as ids in order, earned ones starred.</summary>
    private static string Listed()
    {
        return string.Join(" ", Bridge.Achievements.Select(a => a.id + (a.bEarned ? "*" : "")));
    }

    [Fact]
    public void TheAchievementListArrivesAtSignIn()
    {
        SignIn();
        Assert.Equal("1 2 3 4 5 6 7 8 9 10 11 12", Listed());
        RRGXBoxLiveBridge.Achievement first = Bridge.Achievements[0];
        Assert.Equal("1,10 locked, : Earn 100 skulls.", first.ToString());
        Assert.Equal("Budding Builder", first.name);
    }

    [Fact]
    public void AnAchievementUnlockedOnXboxLiveIsListedEarnedAndFirst()
    {
        SignIn();
        Bridge.UnlockAchievement(5);
        Pump();
        // Unlocking moves the achievement to the front of the list and marks it earned.
        Assert.Equal("5* 1 2 3 4 6 7 8 9 10 11 12", Listed());
    }

    [Fact]
    public void AnAchievementCountedToItsTargetIsKeptAndSentWhenTheListArrives()
    {
        // Defined by id alone, as the game defines its achievements.
        Singleton<JALVANEXAchievementTracker>.CreateInstance();
        // Without this subscription, the finished count would not be sent when the list arrives at
        // sign-in.
        RRGXBoxLiveBridge.OnReceiveAchievements += JALVANEXAchievements.ResubmitAchievements;
        JALVANEXAchievements.AchievementDef gargling = new JALVANEXAchievements.AchievementDef(5, 25);
        // Add returns true only when the count reaches the target of 25: adding 24 leaves it one
        // short, and one more reaches it.
        Assert.False(gargling.Add(24));
        Assert.True(gargling.Add(1));
        Assert.Equal(new[] { gargling }, Singleton<JALVANEXAchievementTracker>.Instance.GetRecentlyAchieved());
        JALVANEXAchievements.SaveOutAchievementData();
        // Saving writes the count into the player's extra data under the definition's DataString
        // key.
        Assert.Equal(25, JALVANEXPlayer.Instance.PlayerExtra[gargling.DataString].AsInt());

        SignIn();
        Pump();
        Assert.Equal("5* 1 2 3 4 6 7 8 9 10 11 12", Listed());
    }

    [Fact]
    public void ACountIsKeptThroughTheFirstSignInAndWhenTheGamersProfileLoadsBeforeSignIn()
    {
        // Hooking the player into sign-in makes the first sign-in take over the local profile "0".
        RRGXBoxLiveBridge.OnSigninSuccess += JALVANEXPlayer.Instance.OnXBLogIn;
        JALVANEXAchievements.AchievementDef gargling = new JALVANEXAchievements.AchievementDef(5, 25);
        JALVANEXPlayer player = JALVANEXPlayer.Instance;
        player.CreateNewPlayer("0", false);
        gargling.Add(7);
        player.SaveData();
        SignIn();
        Assert.Equal(7, player.PlayerExtra[gargling.DataString].AsInt());

        // After signing out, loading the last player signs in again. The pumps let that finish,
        // and the profile keeps the same gamer id and the same count.
        Bridge.SignOut();
        Pump();
        player.LoadLastPlayer();
        Pump(4);
        player.SaveData();
        Assert.Equal(HashOf(GamerXuid), player.PID);
        Assert.Equal(7, player.PlayerExtra[gargling.DataString].AsInt());
    }
}
