using UnityEngine;
using Xunit;

/// <summary>
/// Exercises SFXCountCap.TrySpawnSFX, which spawns an effect prefab only while its cap group has a
/// free slot, returns null otherwise, and reuses pooled instances once they are deactivated. Prefab
/// registers a fresh factory in each test, so the group comes from that test. CountAdmitted spawns
/// until the first refusal, bounded at 20 so a broken cap cannot loop forever. Dispose restores the
/// static SFX flag.
/// </summary>
public class SFXCountCapTests : EngineTest
{
    private static GameObject Prefab(SFXCountCap.eCapGroups group)
    {
        Resources.Register("SFXCountCapTests", () =>
        {
            GameObject go = new GameObject("sfx");
            go.AddComponent<SFXCountCap>().m_capGroup = group;
            return go;
        });
        return (GameObject)Resources.Load("SFXCountCapTests");
    }

    private static GameObject Spawn(GameObject prefab)
    {
        return SFXCountCap.TrySpawnSFX(prefab, Vector3.zero, Quaternion.identity);
    }

    private static int CountAdmitted(GameObject prefab)
    {
        int admitted = 0;
        while (admitted < 20 && Spawn(prefab) != null)
        {
            admitted++;
        }
        return admitted;
    }

    public override void Dispose()
    {
        JALVANEXOptionsHandler.IsSFXOn = true;
        base.Dispose();
    }

    [Fact]
    public void SpawnsWithinTheCapAndReusesReleasedInstances()
    {
        GameObject prefab = Prefab(SFXCountCap.eCapGroups.VO);
        GameObject first = Spawn(prefab);
        // The VO group admits a single instance, so the second spawn is refused while the first
        // holds its slot.
        Assert.Null(Spawn(prefab));
        Assert.True(first.GetComponent<SFXCountCap>().HasPermission);
        EngineLoop.Frame();
        // Deactivating the first instance after a frame returns it to the pool and frees its slot.
        // The next spawn hands back that same object, reactivated and moved to the requested
        // position.
        first.SetActive(false);
        GameObject again = SFXCountCap.TrySpawnSFX(prefab, new Vector3(2f, 0f, 0f), Quaternion.identity);
        Assert.Same(first, again);
        Assert.True(again.activeSelf);
        Assert.True(again.transform.position == new Vector3(2f, 0f, 0f));
        Assert.True(again.GetComponent<SFXCountCap>().HasPermission);
    }

    [Fact]
    public void ExtraReleasesDoNotRaiseTheCap()
    {
        // Releasing a slot that was never taken, three times over, must not lift the count above
        // the cap of one.
        for (int i = 0; i < 3; i++)
        {
            SFXCountCap.ReleasePermission(SFXCountCap.eCapGroups.VO);
        }
        Assert.Equal(1, CountAdmitted(Prefab(SFXCountCap.eCapGroups.VO)));
    }

    [Fact]
    public void SkipsPooledInstancesThatWereDestroyed()
    {
        GameObject prefab = Prefab(SFXCountCap.eCapGroups.FX);
        GameObject first = Spawn(prefab);
        GameObject second = Spawn(prefab);
        first.SetActive(false);
        // Destroy takes effect at the end of the frame. The pool must then skip the destroyed
        // second instance and return the inactive first.
        Object.Destroy(second);
        EngineLoop.Frame();
        Assert.Same(first, Spawn(prefab));
    }

    [Fact]
    public void GrantsNoTokenWhileSfxIsOffAndStillReusesTheInstance()
    {
        // With SFX off no slot is granted, but the object still spawns and goes back to the pool
        // when deactivated.
        JALVANEXOptionsHandler.IsSFXOn = false;
        GameObject prefab = Prefab(SFXCountCap.eCapGroups.FX);
        GameObject fx = Spawn(prefab);
        Assert.False(fx.GetComponent<SFXCountCap>().HasPermission);
        fx.SetActive(false);
        Assert.Same(fx, Spawn(prefab));
    }

    [Fact]
    public void SpawnsAnEffectThatHasNoCap()
    {
        Assert.NotNull(Spawn(new GameObject("uncapped")));
    }
}
