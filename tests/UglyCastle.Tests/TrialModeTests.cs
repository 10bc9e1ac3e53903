/*
 * Checks that the bridge's licence state stays Unknown until an engine frame reads the store
 * licence, and that a change to the licence causes a fresh read. Disposal empties the licence's
 * change event and resets the store, so every test starts from a clean static licence.
 */
using System.Reflection;
using UnityEngine;
using Windows.ApplicationModel.Store;
using Xunit;

public class TrialModeTests : PluginTest
{
    public TrialModeTests() : base(true)
    {
    }

    public override void Dispose()
    {
        // The trial manager stays subscribed to the static licence: drop it so later tests do not see it.
        typeof(LicenseInformation).GetField("LicenseChanged", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(CurrentApp.LicenseInformation, null);
        CurrentApp.ResetForTest();
        base.Dispose();
    }

    [Fact]
    public void ReadsTheTrialLicenceOnTheAppThread()
    {
        Assert.Equal(JALVANEXMetroBridge.eLicenseState.Unknown, JALVANEXMetroBridge.Instance.LicenseState);
        EngineLoop.Frame();
        Assert.Equal(JALVANEXMetroBridge.eLicenseState.Trial, JALVANEXMetroBridge.Instance.LicenseState);
    }

    [Fact]
    public void ReadsTheLicenceAgainWhenItChanges()
    {
        EngineLoop.Frame();
        // Forcing Full by hand means the Trial seen after the next frame can only come from a new
        // read that the purchase triggered.
        JALVANEXMetroBridge.Instance.LicenseState = JALVANEXMetroBridge.eLicenseState.Full;
        CurrentApp.MarkBoughtForTest("uc.noads");
        EngineLoop.Frame();
        Assert.Equal(JALVANEXMetroBridge.eLicenseState.Trial, JALVANEXMetroBridge.Instance.LicenseState);
    }
}
