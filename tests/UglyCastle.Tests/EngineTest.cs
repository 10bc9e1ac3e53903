using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests that run scripts: each test starts with an empty scene, a fresh clock and
/// its own data folder.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataPath;

    protected EngineTest()
    {
        EngineLoop.Reset();
        DataPath = Path.Combine(Path.GetTempPath(), "uglycastle-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataPath);
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", null);
        if (Directory.Exists(DataPath))
        {
            Directory.Delete(DataPath, true);
        }
    }

    /// <summary>Runs frames until the given seconds of game time have passed.</summary>
    protected static void RunSeconds(float seconds)
    {
        EngineLoop.Frames(Mathf.CeilToInt(seconds / EngineLoop.FrameTime));
    }
}
