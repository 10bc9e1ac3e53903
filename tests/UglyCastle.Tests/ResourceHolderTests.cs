using UnityEngine;
using Xunit;

/// <summary>
/// Counts how often the registered factory builds the asset. A second Load returns the cached
/// object without rebuilding, and after a ResourceHolder wrapping it is disposed the next Load
/// builds it again, so builds reaches 2.
/// </summary>
public class ResourceHolderTests : EngineTest
{
    [Fact]
    public void DisposingUnloadsTheHeldAsset()
    {
        int builds = 0;
        Resources.Register("ResourceHolderTests", () =>
        {
            builds++;
            return new GameObject("asset");
        });
        Object asset = Resources.Load("ResourceHolderTests");
        Assert.Same(asset, Resources.Load("ResourceHolderTests"));
        using (new ResourceHolder(asset))
        {
        }
        Resources.Load("ResourceHolderTests");
        Assert.Equal(2, builds);
    }
}
