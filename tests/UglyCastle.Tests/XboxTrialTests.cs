/*
 * Runs Xbox Live bridge scenarios under a trial licence: achievements are queued rather than
 * unlocked, and scores are refused yet still complete; Dispose resets the shared CurrentApp
 * licence state.
 */
using System.Linq;
using System.Reflection;
using Windows.ApplicationModel.Store;
using Xunit;

/// <summary>The Xbox Live jobs a trial licence holds back (the licence is fixed per class, so they are grouped here).</summary>
public class XboxTrialTests : XboxLiveTest
{
    public XboxTrialTests() : base(true)
    {
    }

    public override void Dispose()
    {
        // Drops every LicenseChanged handler through its private backing field, because
        // CurrentApp.LicenseInformation is shared and handlers from one test would otherwise
        // remain in the next.
        typeof(LicenseInformation).GetField("LicenseChanged", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(CurrentApp.LicenseInformation, null);
        CurrentApp.ResetForTest();
        base.Dispose();
    }

    [Fact]
    public void AnAchievementEarnedInTheTrialIsQueuedNotUnlocked()
    {
        SignIn();
        Assert.Equal(JALVANEXMetroBridge.eLicenseState.Trial, JALVANEXMetroBridge.Instance.LicenseState);
        Bridge.UnlockAchievement(7);
        Pump();
        Assert.Equal(new uint[] { 7 }, Bridge.m_pendingTrialAchievements.Select(a => a.id));
        Assert.DoesNotContain(Bridge.Achievements, a => a.bEarned);
    }

    [Fact]
    public void AScoreSubmittedInTheTrialIsRefusedButCompletes()
    {
        SignIn();
        int completed = 0;
        Bridge.SubmitScore(1, RRGXBoxLiveBridge.LeaderboardAggregation.Max, 1200, () => completed++);
        // Checked before any Pump: the refused score's callback has already run once.
        Assert.Equal(1, completed);
        RRGXBoxLiveBridge.LeaderBoardRow[] page = null;
        RRGXBoxLiveBridge.LeaderBoardRow mine = null;
        Bridge.GetLeaderboard(1, 0, 10, (rows, me) =>
        {
            page = rows;
            mine = me;
        });
        Pump();
        Assert.Empty(page);
        // The caller's own row is still returned, with rank uint.MaxValue, even though the page is
        // empty.
        Assert.Equal(uint.MaxValue, mine.rank);
    }
}
