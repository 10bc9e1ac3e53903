/*
 * Tests the bridge's other services: the QA flag in isolated settings, version comparison,
 * message-box popups answered from MessageBox.Answers, the rating request with its skips and
 * waiting time, and live-tile updates built from tile XML. Forget runs before and after each test
 * because the settings, the queued answers and LaunchedTasks.Log are all static. Queued answers
 * are consumed in order, one per shown box.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using UnityEngine;
using Xunit;

public class SystemMiscTests : PluginTest
{
    /// <summary>
    /// This link is handed to the plugin and is expected in the launcher log once the user agrees
    /// to rate.
    /// </summary>
    private const string ReviewURL = "http://go.microsoft.com/fwlink/?LinkId=386385";

    public SystemMiscTests()
    {
        Forget();
    }

    public override void Dispose()
    {
        Forget();
        base.Dispose();
    }

    /// <summary>The settings store, the user's answers and the launchers' log outlive a test.</summary>
    private static void Forget()
    {
        // These keys hold the QA flag and the rating request's state: whether it is done, the skip
        // count and the earliest time to ask again.
        foreach (string key in new[] { "qa", "review_done", "review_skips", "review_not_before" })
        {
            IsolatedStorageSettings.ApplicationSettings.Remove(key);
        }
        MessageBox.Answers.Clear();
        LaunchedTasks.Log.Clear();
    }

    private static JALVANEXMetroBridge Bridge
    {
        get { return JALVANEXMetroBridge.Instance; }
    }

    [Fact]
    public void QABuildIsTheQAFlagInTheSettings()
    {
        Assert.False(JALVANEXMiscTools.IsQABuild());
        IsolatedStorageSettings.ApplicationSettings["qa"] = true;
        Assert.True(JALVANEXMiscTools.IsQABuild());
    }

    [Fact]
    public void AVersionWithAnotherPartIsNewerUnlessThePartIsZero()
    {
        string running = JALVANEXMiscTools.GetBundleVersion();
        // A version with a nonzero part appended is newer than the running one. A trailing .0 part
        // compares as equal, so it is not newer.
        Assert.True(JALVANEXMiscTools.CompareVersions(running + ".1"));
        Assert.False(JALVANEXMiscTools.CompareVersions(running + ".0"));
    }

    [Fact]
    public void PopupTellsTheGameOnItsOwnThreadWhenClosed()
    {
        bool closed = false;
        MessageBox.Answers.Enqueue(MessageBoxResult.OK);
        MessageBox.Answers.Enqueue(MessageBoxResult.OK);
        // Both boxes are answered OK from the queue when the dispatcher runs. The close callback
        // still waits for the next engine frame, where it runs on the game's own thread.
        Bridge.ShowPopup("Offline", "No connection.", () => closed = true);
        Bridge.ShowPopup("Facebook", "Signed out.");
        Dispatcher.Pump();
        Assert.Empty(MessageBox.Answers);
        Assert.False(closed);
        EngineLoop.Frame();
        Assert.True(closed);
    }

    [Fact]
    public void YesNoPopupRunsTheChosenAnswer()
    {
        string said = "";
        // The first box gets Cancel and runs the no action, and the second gets OK and runs the
        // yes action, which gives "no yes".
        MessageBox.Answers.Enqueue(MessageBoxResult.Cancel);
        MessageBox.Answers.Enqueue(MessageBoxResult.OK);
        Bridge.ShowYesNoPopup("Update Required", "Update Now?", () => said += "no ", () => said += "yes");
        Bridge.ShowYesNoPopup("Update Required", "Update Now?", () => said += "no ", () => said += "yes");
        Pump();
        Assert.Equal("no yes", said);
    }

    [Fact]
    public void ReviewIsAskedAfterSkipsAndHoursAndNeverAgainOnceReviewed()
    {
        Plugin.SetReviewURL(ReviewURL);
        int asked = 0;
        Action levelDone = () => Bridge.ShowAskForReview("Enjoying it?", "Rate the game!", 2, 1, () => asked++);
        // The first call does not ask yet.
        levelDone();
        Pump();
        Assert.Equal(0, asked);

        // The second call asks and is declined with Cancel, which sets a wait, so the next two
        // calls stay silent.
        MessageBox.Answers.Enqueue(MessageBoxResult.Cancel);
        levelDone();
        Pump();
        Assert.Equal(1, asked);
        levelDone();
        levelDone();
        Pump();
        Assert.Equal(1, asked);

        // Two hours later.
        IsolatedStorageSettings.ApplicationSettings["review_not_before"] = DateTime.Now.AddMinutes(-1);
        levelDone();
        Pump();
        Assert.Equal(2, asked);
        // This time the request ends with the browser opened on the rating link. After that, no
        // later call asks again.
        Assert.Equal(new[] { "WebBrowserTask: " + ReviewURL }, LaunchedTasks.Log);
        levelDone();
        levelDone();
        Pump();
        Assert.Equal(2, asked);
    }

    [Fact]
    public void TileShowsTheLevelProgressUntilCleared()
    {
        // As LevelsManager builds it after level 3.
        string xml = @"
            <tile>
              <visual version=""2"">
                <binding template=""TileSquare150x150Text02"" fallback=""TileSquareText02"" branding=""Logo"">
                  <text id=""1"">UglyCastle</text>
                  <text id=""2"">You've completed Level 3!</text>
                </binding>
                <binding template=""TileWide310x150ImageAndText01"" fallback=""TileWideImageAndText01"" branding=""None"">
                    <image id=""1"" src=""ms-appx:///Assets/WideTile_noBars.png"" />
                    <text id=""1"">You've completed Level 3!  There's more castles to be built!</text>
                </binding>
                <binding template=""TileSquare310x310ImageAndText01"" branding=""None"">
                  <image id=""1"" src=""ms-appx:///Assets/SquareTile310_noBars.png"" />
                  <text id=""1"">You've completed Level 3!  There's more castles to be built!</text>
                </binding>
              </visual>
            </tile>
        ";
        // The square binding's two texts, joined by a space, become the back content. The wide
        // binding's text becomes the wide back content, and its image becomes the background.
        Bridge.AddTileNotification(new JALVANEXMetroBridge.TileNotifyInfo(xml, "progress"));
        Pump();
        FlipTileData tile = ShellTile.ActiveTiles.First().Shown;
        Assert.Equal("UglyCastle You've completed Level 3!", tile.BackContent);
        Assert.Equal("You've completed Level 3!  There's more castles to be built!", tile.WideBackContent);
        Assert.Equal("ms-appx:///Assets/WideTile_noBars.png", tile.BackgroundImage.OriginalString);

        // The base tile that UC_GameInfo adds next has images only: the progress text stays.
        Bridge.AddTileNotification(new JALVANEXMetroBridge.TileNotifyInfo("<tile><visual><binding template=\"TileSquare150x150Image\"><image id=\"1\" src=\"ms-appx:///Assets/SquareTile.png\"/></binding></visual></tile>", "tag_title", 0));
        Pump();
        Assert.Equal("UglyCastle You've completed Level 3!", tile.BackContent);
        Assert.Equal("ms-appx:///Assets/SquareTile.png", tile.BackgroundImage.OriginalString);

        // Clearing empties all three fields on the same tile object the test keeps reading.
        Bridge.ClearTile();
        Pump();
        Assert.Null(tile.BackContent);
        Assert.Null(tile.WideBackContent);
        Assert.Null(tile.BackgroundImage);
    }
}
