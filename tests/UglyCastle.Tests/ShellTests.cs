/*
 * Starts the phone shell through Program.Start and drives it with Program.Step, Run and Close,
 * then checks what reaches the player. This covers screen size, orientation and first scene, the
 * banner's ad unit by culture and QA flag, lifecycle messages, Back and rotation, and how a failed
 * navigation ends the app. LifecycleProbe is added after start, so it sees only messages sent from
 * then on. Dispose restores the culture, clears the static ad delegates the shell installs and
 * removes the QA setting, since all of them outlive a test.
 */
using System;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using UglyCastle;
using UnityEngine;
using Xunit;
using Application = UnityEngine.Application;

/// <summary>The app shell started as the phone starts it, through Program.</summary>
public class ShellTests : EngineTest
{
    /// <summary>Records the lifecycle messages the player sends the scripts.</summary>
    private class LifecycleProbe : MonoBehaviour
    {
        /// <summary>
        /// Each message is appended with a trailing space, which is why the expected log ends with
        /// one.
        /// </summary>
        public string Log = "";
        public bool SawEscape;

        private void OnApplicationPause(bool paused) { Log += "pause:" + paused + " "; }

        private void OnApplicationFocus(bool focus) { Log += "focus:" + focus + " "; }

        private void OnApplicationQuit() { Log += "quit "; }

        /// <summary>
        /// Back arrives as an Escape key press seen only in its own frame, so the flag is or-ed to
        /// keep it afterwards.
        /// </summary>
        private void Update() { SawEscape |= Input.GetKeyDown(KeyCode.Escape); }
    }

    private readonly CultureInfo m_culture = CultureInfo.CurrentCulture;

    public override void Dispose()
    {
        CultureInfo.CurrentCulture = m_culture;
        JALVANEXMetroBridge._ShowBannerAd = null;
        JALVANEXMetroBridge._ShowLargeAd = null;
        IsolatedStorageSettings.ApplicationSettings.Remove("qa");
        base.Dispose();
    }

    private static LifecycleProbe StartWithProbe()
    {
        Program.Start();
        return new GameObject("probe").AddComponent<LifecycleProbe>();
    }

    [Fact]
    public void StartsThePlayerAndThePlugInsOnceThePlayerHasLoaded()
    {
        // The banner's ad unit depends on the culture, so en-GB fixes which unit the assertion
        // expects.
        CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        Program.Start();
        Assert.Equal(1200, Screen.width);
        Assert.Equal(720, Screen.height);
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        Assert.Equal("TitleScene", Application.loadedLevelName);
        Assert.Equal(Program.Page.DrawingSurfaceBackground, UnityPlayer.UnityApp.Bridge.Control);
        Assert.Equal("AD_UNIT_ID_EN_GB", Program.Page.BannerAd.AdUnitId);
        Assert.Equal(Visibility.Collapsed, Program.Page.StartupStuff.Visibility);
        Assert.NotNull(JALVANEXMetroBridge._ShowBannerAd);
        Assert.NotNull(XBLivePlugin.LivePlugin.Instance);
        Assert.Contains(RRGXBoxLiveBridge.Instance.Leaderboards, lb => lb.name == "Overall" && lb.id == 1);
    }

    [Fact]
    public void QABuildUsesTheTestAdUnit()
    {
        // The QA flag must already be in the settings when the shell starts, so it is set before
        // Start.
        IsolatedStorageSettings.ApplicationSettings["qa"] = true;
        Program.Start();
        Assert.Equal("test_client", Program.Page.BannerAd.ApplicationId);
        Assert.Equal("Image480_80", Program.Page.BannerAd.AdUnitId);
    }

    [Fact]
    public void BannerStaysHiddenForAMinuteAfterAnAdError()
    {
        Program.Start();
        AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowBannerAd(true);
        // This step sends the banner request; the next one delivers the control's error.
        Program.Step();
        // No ad is served: the control reports an error and the shell hides the banner.
        Program.Step();
        Assert.Equal(Visibility.Collapsed, Program.Page.BannerAd.Visibility);
        // A new request to show the banner within the minute after the error leaves it collapsed.
        AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowBannerAd(true);
        Program.Step();
        Assert.Equal(Visibility.Collapsed, Program.Page.BannerAd.Visibility);
        // The large-ad delegate throws instead of showing anything.
        Assert.Throws<Exception>(() => JALVANEXMetroBridge._ShowLargeAd(true));
    }

    [Fact]
    public void BackAndRotationReachThePlayer()
    {
        LifecycleProbe probe = StartWithProbe();
        // The title's script then quits the game, as Back on the title does.
        Program.Run("back");
        Assert.True(probe.SawEscape);
        // A right rotation reaches the player as LandscapeRight.
        Program.Run("rotate right");
        Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);
    }

    [Fact]
    public void LifecycleReachesTheScripts()
    {
        LifecycleProbe probe = StartWithProbe();
        // Deactivate pauses and takes focus away, and activate reverses both. Obscuring by the
        // lock screen only takes focus, unobscure returns it, and Close sends quit.
        Program.Run("deactivate");
        Program.Run("activate");
        Program.Run("obscure locked");
        Program.Run("unobscure");
        Program.Close();
        Assert.Equal("pause:True focus:False pause:False focus:True focus:False focus:True quit ", probe.Log);
    }

    [Fact]
    public void FailedNavigationIsNotHandledAndEndsTheApp()
    {
        Program.Start();
        // Navigation to a page that does not exist fails and is left unhandled. After the next
        // step the app has ended, while the main page remains the frame's content.
        Program.App.RootFrame.Navigate(new Uri("/NoSuchPage.xaml", UriKind.Relative));
        Program.Step();
        Assert.True(Program.Ended);
        Assert.IsType<MainPage_WP8>(Program.App.RootFrame.Content);
    }
}
