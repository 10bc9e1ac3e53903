/*
 * Checks the platform handler that keeps or destroys its GameObject on wake, and the
 * cross-platform config it consults. The config is a "|"-separated list of "key,value" entries,
 * supplied through a registered resource. UseConfig resets the config's private static cache so
 * that each new resource is parsed again. Survives builds a handler as a scene would, applies
 * keep, destroy, QA-only or per-platform settings, and reports whether the object lasted the
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;
using Filter = JALVANEXPlatformHandler.Filter;

public class JALVANEXPlatformHandlerTests : EngineTest
{
    public JALVANEXPlatformHandlerTests()
    {
        // The config holds store=wp8 and ads=off, plus one entry without a comma and one with
        // three parts.
        UseConfig(() => new TextAsset("RRGxpl", Encoding.UTF8.GetBytes("store,wp8|ads,off|broken|a,b,c")));
    }

    public override void Dispose()
    {
        // Clearing the QA-build override and the config resource stops either one leaking into the
        // next test.
        JALVANEXMetroBridge._dbEnabled = null;
        UseConfig(() => null);
        base.Dispose();
    }

    /// <summary>Makes the cross-platform config load anew from the given resource builder.</summary>
    private static void UseConfig(Func<UnityEngine.Object> build)
    {
        Resources.Register(JALVANEXCrossPlatformCfg.RESOURCE_NAME, build);
        BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
        // Without clearing the initialised flag and the cached dictionary, the config would keep
        // its first parse and ignore the new resource.
        typeof(JALVANEXCrossPlatformCfg).GetField("m_bInitialized", flags).SetValue(null, false);
        ((Dictionary<string, string>)typeof(JALVANEXCrossPlatformCfg).GetField("m_cfgData", flags).GetValue(null)).Clear();
    }

    private static Filter F(string key, string value)
    {
        return new Filter { m_key = key, m_value = value };
    }

    /// <summary>Wakes a handler set up as in a scene and tells whether its object outlives the frame.</summary>
    private static bool Survives(Action<JALVANEXPlatformHandler> setup)
    {
        GameObject go = new GameObject("platformed");
        // The object starts inactive, so the filters are in place before the handler wakes when it
        // is activated.
        go.SetActive(false);
        setup(go.AddComponent<JALVANEXPlatformHandler>());
        go.SetActive(true);
        EngineLoop.Frame();
        // Unity's overloaded == reports a destroyed object as null, so this is false once the
        // handler has destroyed its object.
        return go != null;
    }

    [Fact]
    public void KeepsOrDestroysObjectsByTheConfig()
    {
        // A keep list needs only one matching filter, which is store=wp8 here.
        Assert.True(Survives(h => h.m_keepFilters = new[] { F("store", "ios"), F("store", "wp8") }));
        Assert.False(Survives(h => h.m_keepFilters = new[] { F("store", "ios") }));
        Assert.False(Survives(h => h.m_destroyFilters = new[] { F("ads", "off") }));
        Assert.True(Survives(h => h.m_destroyFilters = new[] { F("ads", "on") }));
    }

    [Fact]
    public void DestroyFiltersWinAndAnyValueMatchesOnlySetKeys()
    {
        Assert.False(Survives(h =>
        {
            // Per the test's name, "!^" stands for any value, but only for a key the config sets,
            // so "missing" never matches.
            h.m_destroyFilters = new[] { F("ads", "!^") };
            h.m_keepFilters = new[] { F("store", "wp8") };
        }));
        Assert.True(Survives(h => h.m_destroyFilters = new[] { F("missing", "!^") }));
    }

    [Fact]
    public void QAOnlyObjectsLiveOnlyInQABuilds()
    {
        // The QA-only object dies unless the bridge's _dbEnabled hook reports true.
        Assert.False(Survives(h => h.m_QABuildOnly = true));
        JALVANEXMetroBridge._dbEnabled = () => true;
        Assert.True(Survives(h => h.m_QABuildOnly = true));
    }

    [Fact]
    public void OnlyTheWP8FlagDecidesOnThisPlatform()
    {
        // Only m_WP8 matters here: clearing it destroys the object, while clearing every other
        // platform flag leaves it alive.
        Assert.False(Survives(h => h.m_WP8 = false));
        Assert.True(Survives(h => h.m_iOS = h.m_Android = h.m_Desktop = h.m_MetroARM = false));
    }

    [Fact]
    public void ConfigSkipsMalformedEntries()
    {
        Assert.Equal("wp8", JALVANEXCrossPlatformCfg.GetValue("store"));
        // A malformed entry is skipped, so it reads as "" just like a key that was never set.
        Assert.Equal("", JALVANEXCrossPlatformCfg.GetValue("broken"));
        Assert.Equal("", JALVANEXCrossPlatformCfg.GetValue("a"));
    }
}
