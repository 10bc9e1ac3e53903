/*
 * Tests of JALVANEXBanner against a local HTTP server. The banner reads a config of pipe-separated
 * image and destination pairs and loads each image through its WWWTexture. It rotates images
 * within 20 seconds, and on a click it either opens a web address in a browser task or passes any
 * other text to ms_OnHandleAction. Config can come from a URL, a file or the A/B manager, and an
 * adduplex entry hands the slot over to the AdDuplex hook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Phone.Tasks;
using UnityEngine;
using Xunit;

public class BannerTests : PluginTest
{
    private readonly LocalServer m_server = new LocalServer();
    private readonly List<bool> m_adDuplex = new List<bool>();
    private readonly string m_imageA;
    private readonly string m_imageB;

    public BannerTests()
    {
        // JALVANEXBanner.Instance is built from this registered prefab.
        Resources.Register("JALVANEXBanner", () => new GameObject("JALVANEXBanner").AddComponent<JALVANEXBanner>().gameObject);
        // Calls that show or hide AdDuplex are recorded in m_adDuplex.
        JALVANEXMetroBridge._ShowBannerAdDuplex = m_adDuplex.Add;
        LaunchedTasks.Log.Clear();
        m_imageA = m_server.Url + "a.png";
        m_imageB = m_server.Url + "b.png";
        m_server.Bodies["/a.png"] = "banner image A";
        m_server.Bodies["/b.png"] = "banner image B";
    }

    public override void Dispose()
    {
        // A download stopped halfway would hold the one download slot that all WWWTextures share.
        LocalServer.FramesUntil(() => (int)typeof(WWWTexture).GetField("ms_numActive", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == 0);
        m_server.Dispose();
        JALVANEXMetroBridge._ShowBannerAdDuplex = null;
        JALVANEXBanner.ms_OnHandleAction = null;
        base.Dispose();
    }

    private string Config(string text)
    {
        // Writes the config under DataPath and returns its file URI, so the banner reads it
        // without the server.
        string path = Path.Combine(Directory.CreateDirectory(DataPath).FullName, "banner.txt");
        File.WriteAllText(path, text);
        return new Uri(path).AbsoluteUri;
    }

    [Fact]
    public void RotatesTheConfiguredBannersAndOpensTheClickedAddress()
    {
        // Image and destination pairs: A opens a web address, and B leads to an in-game action
        // named shop.
        m_server.Bodies["/banner.txt"] = m_imageA + "|http://www.example.com/castle|" + m_imageB + "|shop";
        JALVANEXBanner.ShowBanner(true);
        JALVANEXBanner banner = JALVANEXBanner.Instance;
        WWWTexture image = banner.GetComponent<WWWTexture>();
        banner.DownloadSimpleCfg(m_server.Url + "banner.txt");
        // Downloads run over frames, so frames are stepped until the first image has arrived.
        LocalServer.FramesUntil(() => image.RemoteTexture != null);
        Assert.Equal(m_imageA, image.m_serverPath);

        banner.SendMessage("OnClicked");
        Pump();
        Assert.Equal(new[] { "WebBrowserTask: http://www.example.com/castle" }, LaunchedTasks.Log);
        // The click is also logged to Flurry, with an empty loc and the destination.
        Assert.Contains(File.ReadAllLines(Path.Combine(DataPath, "flurry_log.txt")), l => l.EndsWith("LogEvent JALVANEXBannerClicked loc=, dest=http://www.example.com/castle"));

        Texture2D first = image.RemoteTexture;
        RunSeconds(20);
        // After 20 seconds the banner moves on to B. The wait is for a new texture because the
        // download finishes frames later.
        LocalServer.FramesUntil(() => image.RemoteTexture != first);
        Assert.Equal(m_imageB, image.m_serverPath);
        string action = null;
        JALVANEXBanner.ms_OnHandleAction = a => action = a;
        banner.SendMessage("OnClicked");
        // A destination that is not a web address goes to ms_OnHandleAction, and no second browser
        // task is launched.
        Assert.Equal("shop", action);
        Assert.Single(LaunchedTasks.Log);
    }

    [Fact]
    public void ConfigReadWhileHiddenShowsItsFirstBannerOnceShown()
    {
        JALVANEXBanner banner = JALVANEXBanner.Instance;
        WWWTexture image = banner.GetComponent<WWWTexture>();
        banner.DownloadSimpleCfg(Config(m_imageA + "|http://www.example.com/castle"));
        // Waits until no WWWProcessor is left, meaning the config download has finished. While the
        // banner is hidden, no image has been requested.
        LocalServer.FramesUntil(() => UnityEngine.Object.FindObjectOfType<WWWProcessor>() == null);
        Assert.Null(image.m_serverPath);

        JALVANEXBanner.ShowBanner(true);
        LocalServer.FramesUntil(() => image.RemoteTexture != null);
        Assert.Equal(m_imageA, image.m_serverPath);
    }

    [Fact]
    public void ABTestBannersRotateAlsoPastTheLastAction()
    {
        JALVANEXBanner.ShowBanner(true);
        WWWTexture image = JALVANEXBanner.Instance.GetComponent<WWWTexture>();
        // Here description lists both images and action gives only one destination, yet rotation
        // still reaches B.
        RRGABTestManager.Instance.ReceiveABTestData(new Dictionary<string, Dictionary<string, string>>
        {
            { "JALVANEXBanner", new Dictionary<string, string> { { "description", m_imageA + "|" + m_imageB }, { "action", "shop" } } }
        });
        LocalServer.FramesUntil(() => image.RemoteTexture != null);
        RunSeconds(20);
        LocalServer.FramesUntil(() => image.m_serverPath == m_imageB);
        Assert.Equal(m_imageB, image.m_serverPath);
    }

    [Fact]
    public void AdDuplexEntryHandsTheSlotOverAndHidesTheBanner()
    {
        JALVANEXBanner.ShowBanner(true);
        // The adduplex entry makes the banner call the hook with false and then true, and
        // deactivate itself.
        JALVANEXBanner.Instance.DownloadSimpleCfg(Config("adduplex|adduplex|" + m_imageA + "|shop"));
        LocalServer.FramesUntil(() => m_adDuplex.Count == 2);
        Assert.Equal(new[] { false, true }, m_adDuplex);
        Assert.False(JALVANEXBanner.Instance.gameObject.activeSelf);
    }
}
