using UnityEngine;
using Xunit;

/// <summary>
/// Covers the four singleton bases. AutoCreatedSingleton creates its instance on first access and
/// keeps it across level loads until StaticDestroy. MonoSingleton keeps the first placed component
/// and removes a later duplicate. Singleton of a plain class exists only between CreateInstance and
/// StaticDestroy. SingletonResource instantiates the prefab registered under its type name once, or
/// gives null when none is registered. LoadLevel loads another level and runs a frame so
/// level-change cleanup is done before the checks.
/// </summary>
public class SingletonsTests : EngineTest
{
    public class Auto : AutoCreatedSingleton<Auto>
    {
    }

    public class Placed : MonoSingleton<Placed>
    {
    }

    public class Plain
    {
    }

    public class Loaded : SingletonResource<Loaded>
    {
        public int m_level;
    }

    public class Unregistered : SingletonResource<Unregistered>
    {
    }

    private static void LoadLevel()
    {
        Application.LoadLevel("next");
        EngineLoop.Frame();
    }

    [Fact]
    public void AutoCreatedSingletonMakesOneInstanceThatOutlivesLevels()
    {
        Auto first = Auto.Instance;
        Assert.Same(first, Auto.Instance);
        LoadLevel();
        Assert.True(first != null);
        Assert.Same(first, Auto.Instance);

        // After StaticDestroy the next Instance access creates a different object.
        Auto.StaticDestroy();
        Assert.False(Auto.Exists());
        Assert.NotSame(first, Auto.Instance);
    }

    [Fact]
    public void MonoSingletonDestroysADuplicate()
    {
        Placed first = new GameObject("first").AddComponent<Placed>();
        Assert.Same(first, Placed.Instance);
        Placed duplicate = new GameObject("duplicate").AddComponent<Placed>();
        // The duplicate is destroyed only at the end of the frame, so a frame runs before it reads
        // as null.
        EngineLoop.Frame();
        Assert.True(duplicate == null);
        Assert.True(first != null);
    }

    [Fact]
    public void SingletonExistsFromCreateUntilDestroy()
    {
        Assert.False(Singleton<Plain>.Exists());
        Singleton<Plain>.CreateInstance();
        Assert.NotNull(Singleton<Plain>.Instance);
        Singleton<Plain>.StaticDestroy();
        Assert.Null(Singleton<Plain>.Instance);
    }

    [Fact]
    public void SingletonResourceInstantiatesItsPrefabOnce()
    {
        // The type's name is the key the prefab is found under, since Instance returns this
        // prefab's copy.
        Resources.Register(typeof(Loaded).ToString(), () =>
        {
            GameObject prefab = new GameObject("Loaded");
            prefab.AddComponent<Loaded>().m_level = 7;
            return prefab;
        });
        Loaded instance = Loaded.Instance;
        Assert.Equal(7, instance.m_level);
        // The copy is active in the hierarchy and, as the checks below show, survives a level load
        // as the same object.
        Assert.True(instance.gameObject.activeInHierarchy);
        LoadLevel();
        Assert.Same(instance, Loaded.Instance);
        Assert.True(instance != null);
    }

    [Fact]
    public void SingletonResourceWithoutAPrefabGivesNull()
    {
        Assert.Null(Unregistered.Instance);
    }
}
