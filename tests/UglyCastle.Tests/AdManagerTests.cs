/*
 * Unit tests for the ad manager. Each test starts with a player, the A/B manager and a "Pause"
 * location that holds three units weighted 1, 3 and 0. The show and hide callbacks of those units
 * write "show name" and "hide name" into one shared log. A test drives the manager either through
 * a requester component on a screen object or by calling ShowAd directly, then reads the log to
 * see which unit ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AdManagerTests : PluginTest
{
    private readonly List<string> m_log = new List<string>();
    private readonly JALVANEXAdManager m_ads;

    public AdManagerTests()
    {
        JALVANEXPlayer.Instance.CreateNewPlayer("42", false);
        // The A/B manager is up before the ad manager starts, as in the game.
        RRGABTestManager.CreateInstance();
        m_ads = JALVANEXAdManager.Instance;
        m_ads.SetLocations(new[] { "Pause" }, new[] { 0 });
        Unit("Pause", "house", 1f);
        Unit("Pause", "pubc", 3f);
        Unit("Pause", "video", 0f);
        EngineLoop.Frame();
    }

    private JALVANEXAdManager.AdUnit Unit(string location, string name, float weight, Action<JALVANEXAdManager.AdUnit> preload = null)
    {
        return m_ads.AddUnit(location, name, preload, u => m_log.Add("show " + name), u => m_log.Add("hide " + name), weight);
    }

    /// <summary>A screen that asks for an ad at the location while it is up.</summary>
    private static GameObject Screen(string location)
    {
        GameObject screen = new GameObject(location);
        // The requester is added while the object is inactive because Unity runs OnEnable inside
        // AddComponent on an active object, before m_adLocation could be set. Activating
        // afterwards makes the request with the location already in place.
        screen.SetActive(false);
        screen.AddComponent<JALVANEXAdRequester>().m_adLocation = location;
        screen.SetActive(true);
        return screen;
    }

    private int Shown(string name)
    {
        return m_log.Count(l => l == "show " + name);
    }

    [Fact]
    public void ScreensShowUnitsInProportionToTheirWeights()
    {
        UnityEngine.Random.seed = 7;
        GameObject pause = Screen("Pause");
        // Screen has already activated the object once, so these 399 toggles bring the total to
        // 400 requests. At weights 1 and 3, house should take about a quarter, 100, and the fixed
        // seed keeps its count inside 70 to 130.
        for (int i = 1; i < 400; i++)
        {
            pause.SetActive(false);
            pause.SetActive(true);
        }
        Assert.InRange(Shown("house"), 70, 130);
        Assert.Equal(400, Shown("house") + Shown("pubc"));
        Assert.Equal(0, Shown("video"));
        // Each of the 399 deactivations hides the weight-0 video unit too, even though it was
        // never shown.
        Assert.Equal(399, m_log.Count(l => l == "hide video"));
    }

    [Fact]
    public void UnitIsShownOnlyOncePreloaded()
    {
        m_ads.SetLocations(new[] { "Video" }, null);
        int preloads = 0;
        JALVANEXAdManager.AdUnit video = Unit("Video", "rewarded", 1f, u => preloads++);
        // Asking for a unit that has not been preloaded shows nothing and starts exactly one
        // preload.
        m_ads.ShowAd("Video", true);
        Assert.Empty(m_log);
        Assert.Equal(1, preloads);
        video.MarkPreloaded();
        m_ads.ShowAd("Video", true);
        Assert.Equal(new[] { "show rewarded" }, m_log);
        // Shown, the unit waits for its next preload; hiding the location still hides it.
        video.MarkNone();
        m_ads.ShowAd("Video", false);
        Assert.Equal(new[] { "show rewarded", "hide rewarded" }, m_log);
    }

    [Fact]
    public void ABTestDataSetsWeights()
    {
        // The A/B entry sets weights by unit name. With house and pubc at 0, only video, at 2, can
        // be picked.
        RRGABTestManager.Instance.ReceiveABTestData(new Dictionary<string, Dictionary<string, string>>
        {
            { "AdCfg.wp8", new Dictionary<string, string> { { "house", "0" }, { "pubc", "0" }, { "video", "2" } } }
        });
        m_ads.ShowAd("Pause", true);
        Assert.Equal(new[] { "show video" }, m_log);
    }
}
