using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

    /// <summary>The scripts' static events and hooks, with the handlers they held before the test.</summary>
    private readonly List<KeyValuePair<FieldInfo, Delegate[]>> m_hooks = new List<KeyValuePair<FieldInfo, Delegate[]>>();

    protected EngineTest()
    {
        foreach (Type type in typeof(UC_GameInfo).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
            {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly)
                {
                    Delegate hook = (Delegate)field.GetValue(null);
                    m_hooks.Add(new KeyValuePair<FieldInfo, Delegate[]>(field, hook == null ? new Delegate[0] : hook.GetInvocationList()));
                }
            }
        }
        EngineLoop.Reset();
        DataPath = Path.Combine(Path.GetTempPath(), "uglycastle-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataPath);
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        // The handlers that the test's scripts and contexts hooked into static events go with
        // them: a later test must not call into them. Hooks to static methods stay.
        ForgetHooks();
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

    /// <summary>
    /// Drops the handlers that the test's scripts and contexts have hooked into static events so far,
    /// as the game's next start in a new process would find them (before starting the game again).
    /// </summary>
    protected void ForgetHooks()
    {
        foreach (KeyValuePair<FieldInfo, Delegate[]> field in m_hooks)
        {
            Delegate hook = (Delegate)field.Key.GetValue(null);
            foreach (Delegate handler in hook == null ? new Delegate[0] : hook.GetInvocationList())
            {
                if (handler.Target != null && Array.IndexOf(field.Value, handler) < 0)
                {
                    hook = Delegate.Remove(hook, handler);
                }
            }
            field.Key.SetValue(null, hook);
        }
    }
}
