using System.Collections.Generic;
using System.IO;
using System.Linq;
using FlurryWP8SDK;
using Xunit;

public class AnalyticsTests : PluginTest
{
    private string[] FlurryLog()
    {
        return File.ReadAllLines(Path.Combine(DataPath, Api.LogFile)).Select(line => line.Split('\t')[1]).ToArray();
    }

    [Fact]
    public void SessionAndEventsReachFlurry()
    {
        JALVANEXAnalytics.StartSession("qa-key");
        JALVANEXAnalytics.LogEvent("Menu.Pause", false);
        JALVANEXAnalytics.LogEventWithParameters("Store.BoughtIAP", new Dictionary<string, string> { { "sku", "uc.lives" } }, false, true);
        string[] log = FlurryLog();
        Assert.Equal("StartSession qa-key", log[0]);
        Assert.Matches(@"^SetVersion \d+(\.\d+)+$", log[1]);
        Assert.Equal(new[] { "LogEvent Menu.Pause", "LogEvent Store.BoughtIAP sku=uc.lives" }, log.Skip(2));
    }

    [Fact]
    public void ATimedEventIsEndedWhenDisposed()
    {
        using (new JALVANEXAnalytics.TimedEvent("Game.PlayLevel_3", new Dictionary<string, string> { { "mode", "hard" } }, true))
        {
        }
        Assert.Equal(new[] { "LogEvent Game.PlayLevel_3 (timed) mode=hard", "EndTimedEvent Game.PlayLevel_3" }, FlurryLog());
    }
}
