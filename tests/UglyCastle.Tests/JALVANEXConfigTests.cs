/*
 * Checks JALVANEXConfig downloads from a LocalServer. A config whose hash tag validates is
 * accepted, and listeners registered through RegisterForUpdates are told. A download that fails
 * validation, or that the server has no body for, falls back to m_fallbackConfig only if that text
 * validates. DownloadCfgIfTime fetches again only once timeBetweenCfgRefresh has passed. The
 * constructor sets the static application hash used by both AddFileHash and the check; Dispose
 * clears it and stops the server.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Xunit;

public class JALVANEXConfigTests : EngineTest
{
    private const string Cfg = "<config><bonus>5</bonus></config>";
    private readonly LocalServer m_server = new LocalServer();
    private readonly List<JALVANEXConfig> m_told = new List<JALVANEXConfig>();

    public JALVANEXConfigTests()
    {
        JALVANEXCrypt.ms_applicationHash = "app-secret";
    }

    public override void Dispose()
    {
        m_server.Dispose();
        JALVANEXCrypt.ms_applicationHash = string.Empty;
        base.Dispose();
    }

    private T Download<T>(string path, string fallback) where T : JALVANEXConfig
    {
        // Builds the config, optionally attaches install text as a TextAsset, registers a listener
        // recording every config it is told about, then starts the download.
        T cfg = new GameObject("config").AddComponent<T>();
        if (fallback != null)
        {
            cfg.m_fallbackConfig = new TextAsset("cfg", Encoding.UTF8.GetBytes(fallback));
        }
        cfg.RegisterForUpdates(c => m_told.Add(c));
        cfg.DownloadCfg(m_server.Url + path);
        return cfg;
    }

    [Fact]
    public void DownloadsAValidConfigAndTellsListeners()
    {
        m_server.Bodies["/cfg.xml"] = JALVANEXCrypt.AddFileHash(Cfg, true);
        JALVANEXConfig cfg = Download<JALVANEXConfigXML>("cfg.xml", null);
        LocalServer.FramesUntil(() => m_told.Count > 0);
        Assert.Equal(new[] { cfg }, m_told);

        int late = 0;
        cfg.RegisterForUpdates(c => late++);
        // A listener added after an update is told at once.
        Assert.Equal(1, late);
    }

    [Fact]
    public void TamperedConfigIsRefusedUnlessTheInstallConfigChecksOut()
    {
        // Changing the value after hashing makes the downloaded text fail validation.
        m_server.Bodies["/cfg.json"] = JALVANEXCrypt.AddFileHash(Cfg, true).Replace("5", "500");
        JALVANEXConfig bare = Download<JALVANEXConfigJSON>("cfg.json", null);
        JALVANEXConfig withFallback = Download<JALVANEXConfigJSON>("cfg.json", JALVANEXCrypt.AddFileHash(Cfg, true));
        LocalServer.FramesUntil(() => m_told.Contains(withFallback));
        // The 0.5 argument bounds the wait, since the config without a fallback is expected never
        // to be told.
        LocalServer.FramesUntil(() => m_told.Contains(bare), 0.5);
        Assert.Equal(new[] { withFallback }, m_told);
    }

    [Fact]
    public void MissingConfigFallsBackToAValidInstallConfig()
    {
        JALVANEXConfig valid = Download<JALVANEXConfigXML>("missing.xml", JALVANEXCrypt.AddFileHash(Cfg, true));
        // The edited install text fails validation, so this config must never be told.
        JALVANEXConfig edited = Download<JALVANEXConfigXML>("missing.xml", JALVANEXCrypt.AddFileHash(Cfg, true).Replace("5", "500"));
        LocalServer.FramesUntil(() => m_told.Contains(valid));
        LocalServer.FramesUntil(() => m_told.Contains(edited), 0.5);
        Assert.Equal(new[] { valid }, m_told);
    }

    [Fact]
    public void RefetchesOnlyAfterTheRefreshTime()
    {
        m_server.Bodies["/cfg.xml"] = JALVANEXCrypt.AddFileHash(Cfg, true);
        JALVANEXConfig cfg = Download<JALVANEXConfigXML>("cfg.xml", null);
        cfg.timeBetweenCfgRefresh = 1f;
        LocalServer.FramesUntil(() => m_told.Count == 1);
        // Right after a fetch the one-second refresh time has not passed, so no new download
        // starts.
        Assert.False(cfg.DownloadCfgIfTime());

        RunSeconds(1.1f);
        Assert.True(cfg.DownloadCfgIfTime());
        LocalServer.FramesUntil(() => m_told.Count == 2);
        // Two hits on the server: the first download and the timed one.
        Assert.Equal(2, m_server.Hits("/cfg.xml"));
    }
}
