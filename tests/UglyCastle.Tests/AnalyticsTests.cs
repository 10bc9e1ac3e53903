/*
 * Tests of the analytics wrapper. Flurry calls are checked through the log file at Api.LogFile
 * under DataPath. The Swrve switch is checked through a config subclass that feeds already-parsed
 * data straight into config processing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FlurryWP8SDK;
using UnityEngine;
using Xunit;

public class AnalyticsTests : PluginTest
{
    private string[] FlurryLog()
    {
        // Keeps only the second tab-separated field of each line and drops the first column. A
        // line with no tab would throw.
        return File.ReadAllLines(Path.Combine(DataPath, Api.LogFile)).Select(line => line.Split('\t')[1]).ToArray();
    }

    /// <summary>A config as a platform that parses it hands it on.</summary>
    private class ParsedConfig : JALVANEXConfig
    {
        /// <summary>
        /// Puts the given map under "analytics" in m_data and processes it as if it had just been
        /// parsed.
        /// </summary>
        public void Parsed(Dictionary<string, object> analytics)
        {
            m_data = new Dictionary<string, object> { { "analytics", analytics } };
            ProcessCfg(null);
        }

        /// <summary>
        /// Left empty so that processing this config applies no A/B tests.
        /// </summary>
        protected override void ApplyABTests()
        {
        }
    }

    [Fact]
    public void ConfigWithoutTheSwrveEntryLeavesSwrveOnAndOneOfZeroTurnsItOff()
    {
        JALVANEXAnalytics analytics = JALVANEXAnalytics.Instance;
        analytics.SetSwrveInfo(1, "key");
        analytics.StartSwrve();
        ParsedConfig cfg = new GameObject("config").AddComponent<ParsedConfig>();
        analytics.RegisterWithCfg(cfg);
        cfg.Parsed(new Dictionary<string, object>());
        EngineLoop.Frame();
        Assert.True(analytics.IsSwrveOn);
        cfg.Parsed(new Dictionary<string, object> { { "bUseSwrve", 0L } });
        EngineLoop.Frame();
        Assert.False(analytics.IsSwrveOn);
    }

    [Fact]
    public void SessionAndEventsReachFlurry()
    {
        JALVANEXAnalytics.StartSession("qa-key");
        JALVANEXAnalytics.LogEvent("Menu.Pause", false);
        JALVANEXAnalytics.LogEventWithParameters("Store.BoughtIAP", new Dictionary<string, string> { { "sku", "uc.lives" } }, false, true);
        string[] log = FlurryLog();
        Assert.Equal("StartSession qa-key", log[0]);
        // StartSession also writes a SetVersion line with a dotted version number, ahead of the
        // events.
        Assert.Matches(@"^SetVersion \d+(\.\d+)+$", log[1]);
        Assert.Equal(new[] { "LogEvent Menu.Pause", "LogEvent Store.BoughtIAP sku=uc.lives" }, log.Skip(2));
    }

    [Fact]
    public void ATimedEventIsEndedWhenDisposed()
    {
        // Disposing the event ends it, so the empty using block alone produces both the timed
        // LogEvent and the EndTimedEvent lines.
        using (new JALVANEXAnalytics.TimedEvent("Game.PlayLevel_3", new Dictionary<string, string> { { "mode", "hard" } }, true))
        {
        }
        Assert.Equal(new[] { "LogEvent Game.PlayLevel_3 (timed) mode=hard", "EndTimedEvent Game.PlayLevel_3" }, FlurryLog());
    }
}
