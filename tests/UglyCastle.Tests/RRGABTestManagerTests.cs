/*
 * Checks that the A/B values Swrve hands over reach RRGABTestManager listeners registered before
 * or after the delivery. It also checks that a delivery with no resources marks the data ready
 * without calling any listener.
 */
using System.IO;
using Xunit;

public class RRGABTestManagerTests : EngineTest
{
    /// <summary>Starts Swrve, which hands the user's A/B resources (from the given JSON, if any) to the manager.</summary>
    private void StartSwrve(string resourcesJson)
    {
        // With null no file is written, so Swrve starts with no resources.
        if (resourcesJson != null)
        {
            Directory.CreateDirectory(DataPath);
            File.WriteAllText(Path.Combine(DataPath, "swrve_resources.json"), resourcesJson);
        }
        JALVANEXAnalytics.Instance.SetSwrveInfo(1, "key");
        JALVANEXAnalytics.Instance.StartSwrve();
    }

    [Fact]
    public void SwrveValuesReachEarlyAndLateListeners()
    {
        RRGABTestManager manager = RRGABTestManager.Instance;
        string early = null;
        string late = null;
        manager.RegisterForABData(() => early = manager.GetTestValue("Shop.layout"));
        StartSwrve("{\"Shop.layout\":{\"description\":\"grid\",\"columns\":\"3\"}}");
        // Registered after the delivery, this listener is called at once, since no further
        // delivery follows.
        manager.RegisterForABData(() => late = manager.GetTestData("Shop.layout")["columns"]);
        Assert.Equal("grid", early);
        Assert.Equal("3", late);
    }

    [Fact]
    public void EmptyDeliveryMarksDataReadyWithoutCallingListeners()
    {
        int calls = 0;
        RRGABTestManager.Instance.RegisterForABData(() => calls++);
        StartSwrve(null);
        RRGABTestManager.Instance.RegisterForABData(() => calls++);
        Assert.True(RRGABTestManager.Instance.IsTestDataReady);
        Assert.Equal(0, calls);
    }
}
