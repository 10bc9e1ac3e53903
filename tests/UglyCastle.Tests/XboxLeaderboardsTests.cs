/*
 * Checks leaderboards both through the Xbox Live bridge and through the game's
 * JALVANEXLeaderboards singleton. Board() seeds the service's board 1 as a file in the data folder
 * before sign-in, and Boards() builds the singleton with its XBL provider. The singleton is
 * destroyed after each test, so every test builds its own.
 */
using System.IO;
using System.Linq;
using Xunit;

public class XboxLeaderboardsTests : XboxLiveTest
{
    public override void Dispose()
    {
        Singleton<JALVANEXLeaderboards>.StaticDestroy();
        base.Dispose();
    }

    /// <summary>Scores already on the service's "Overall" board (id 1), one "xuid, gamertag, score" a row.</summary>
    private void Board(params string[] rows)
    {
        string folder = Directory.CreateDirectory(Path.Combine(DataPath, "xboxlive")).FullName;
        // Rows are given with a comma and a space between fields; the file stores them
        // tab-separated.
        File.WriteAllLines(Path.Combine(folder, "leaderboard_1.txt"), rows.Select(r => r.Replace(", ", "\t")));
    }

    private static string Row(RRGXBoxLiveBridge.LeaderBoardRow row)
    {
        return row.rank + " " + row.gamerTag + " " + string.Join(",", row.scoresData);
    }

    /// <summary>The game's combined and local leaderboards, with the XBL provider as UC_GameInfo makes it.</summary>
    private static JALVANEXLeaderboards Boards()
    {
        Singleton<JALVANEXLeaderboards>.CreateInstance();
        // The provider object is not kept; only the singleton is returned for the tests to use.
        new RRGLB_XBL("Overall", RRGXBoxLiveBridge.LeaderboardAggregation.Max);
        return Singleton<JALVANEXLeaderboards>.Instance;
    }

    [Fact]
    public void APageOfTheBoardComesWithThePlayersOwnRow()
    {
        Board("2533274800000002, Brick Layer, 3000", "2533274800000001, Test Gamer, 1200", "2533274800000003, Tower Keeper, 800");
        SignIn();
        RRGXBoxLiveBridge.LeaderBoardRow[] page = null;
        RRGXBoxLiveBridge.LeaderBoardRow mine = null;
        // Asking from position 2 for up to 5 rows of a three-row board sorted 3000, 1200, 800
        // leaves only the third row, rank 3. The signed-in gamer's own row, rank 2, comes back
        // separately.
        Bridge.GetLeaderboard(1, 2, 5, (rows, me) =>
        {
            page = rows;
            mine = me;
        });
        Pump();
        Assert.Equal(new[] { "3 Tower Keeper 800" }, page.Select(Row));
        Assert.Equal("2 Test Gamer 1200", Row(mine));
    }

    [Fact]
    public void ABoardAskedForBeforeSignInComesBackEmptyAtOnce()
    {
        bool answered = false;
        // Before sign-in the callback runs at once, inside the call, with both values null.
        Bridge.GetLeaderboard(1, 0, 10, (rows, me) => answered = rows == null && me == null);
        Assert.True(answered);
    }

    [Fact]
    public void SubmittedScoresReachTheServiceAndComeBackInTheCombinedBoard()
    {
        Board("2533274800000002, Brick Layer, 3000", "2533274800000003, Tower Keeper, 800");
        JALVANEXLeaderboards boards = Boards();
        SignIn();
        int submitted = 0;
        boards.m_SubmitsDone = () => submitted++;
        boards.SubmitHighScore("Overall", 1200);
        Pump();
        boards.SubmitHighScore("Overall", 900);
        Pump();
        Assert.Equal(2, submitted);
        // The local history holds five scores, highest first, with unused slots set to zero.
        Assert.Equal(new[] { 1200, 900, 0, 0, 0 }, boards.GetHighScoresHistory("Overall"));

        int updated = 0;
        boards.m_UpdatesDone = () => updated++;
        boards.CombineLeaderboards("Overall", false);
        Pump();
        Assert.Equal(1, updated);
        // Each entry prints as a padded rank, the name and the score; IsMe is true only for the
        // signed-in gamer's row.
        Assert.Equal(new[] { "001. Brick Layer   3000 False", "002. Test Gamer   1200 True", "003. Tower Keeper   800 False" }, boards.GetTop("Overall", 5).Select(r => r + " " + r.IsMe));
        // The score to beat next: none above the top one, and none on a board cleared for a new fetch.
        Assert.Equal("Brick Layer", boards.FindNextClosestScore("Overall", 1200).displayName);
        Assert.Null(boards.FindNextClosestScore("Overall", 3000));
        boards.Clear("Overall");
        Assert.Null(boards.FindNextClosestScore("Overall", 1200));
    }

    [Fact]
    public void AScoreSubmittedWhileSignedOutDoesNotEndALaterSubmitEarly()
    {
        JALVANEXLeaderboards boards = Boards();
        // This submit happens while signed out and must not be counted when the later submit
        // finishes.
        boards.SubmitHighScore("Overall", 700);
        SignIn();
        int submitted = 0;
        boards.m_SubmitsDone = () => submitted++;
        boards.SubmitHighScore("Overall", 900);
        // Submitting stays true until the pump completes the submit, and then exactly one done
        // callback fires.
        Assert.True(boards.IsSubmitting);
        Pump();
        Assert.Equal(1, submitted);
        Assert.False(boards.IsSubmitting);
    }

    [Fact]
    public void AServiceScoreAboveTheLocalBestJoinsTheLocalHistory()
    {
        // The service holds 5000 for the signed-in gamer, above the 700 submitted locally, so
        // combining puts 5000 at the head of the history.
        Board("2533274800000001, Test Gamer, 5000");
        JALVANEXLeaderboards boards = Boards();
        boards.SubmitHighScore("Overall", 700);
        SignIn();
        boards.CombineLeaderboards("Overall", false);
        Pump();
        Assert.Equal(new[] { 5000, 700, 0, 0, 0 }, boards.GetHighScoresHistory("Overall"));
    }
}
