using UnityEngine;

/// <summary>
/// Effects that outlive the object that spawned them: they are kept under one container that
/// survives scene loads, and are stopped (left to finish) or killed (removed at once) by handle.
/// </summary>
public static class JALVANEXGlobalVFXContainer
{
    private static GameObject ms_container;

    private static Transform Container
    {
        get
        {
            if (ms_container == null)
            {
                ms_container = new GameObject("JALVANEXGlobalVFX");
                Object.DontDestroyOnLoad(ms_container);
            }
            return ms_container.transform;
        }
    }

    public static GameObject SpawnGlobalVFX(GameObject prefab)
    {
        return SpawnGlobalVFX(prefab, prefab.transform.position, prefab.transform.rotation);
    }

    public static GameObject SpawnGlobalVFX(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject inst = Object.Instantiate(prefab, position, rotation) as GameObject;
        inst.transform.parent = Container;
        return inst;
    }

    /// <summary>Stops emitting; the effect is removed once its last particles have lived out.</summary>
    public static void StopGlobalVFX(GameObject inst)
    {
        if (inst == null)
        {
            return;
        }
        float lifetime = 0f;
        foreach (ParticleSystem ps in inst.GetComponentsInChildren<ParticleSystem>())
        {
            ps.Stop();
            lifetime = Mathf.Max(lifetime, ps.startLifetime);
        }
        Object.Destroy(inst, lifetime);
    }

    public static void KillGlobalVFX(GameObject inst)
    {
        if (inst != null)
        {
            Object.Destroy(inst);
        }
    }
}
