using Xunit;

/// <summary>The plug-in built as the full game (as the app builds it) has no trial manager.</summary>
public class FullGameLicenceTests : PluginTest
{
    [Fact]
    public void LeavesTheLicenceUnknown()
    {
        Pump();
        Assert.Equal(JALVANEXMetroBridge.eLicenseState.Unknown, JALVANEXMetroBridge.Instance.LicenseState);
    }
}
