using UnityEngine;
using Xunit;

/// <summary>
/// Checks that after one frame SetRenderQueue writes its queue value into the renderer's own
/// material instance. With m_bAllChildren set, it also writes it into child renderers.
/// </summary>
public class SetRenderQueueTests : EngineTest
{
    private static Renderer AddRenderer(GameObject go, Material shared)
    {
        Renderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = shared;
        return r;
    }

    [Fact]
    public void SetsTheQueueOnItsOwnMaterialCopy()
    {
        GameObject go = new GameObject("queued");
        Material shared = new Material(Shader.Find("Diffuse"));
        Renderer r = AddRenderer(go, shared);
        go.AddComponent<SetRenderQueue>().m_renderQueue = 3000;
        EngineLoop.Frame();
        // Reading r.material gives the renderer's per-instance copy. The shared material keeps the
        // Diffuse shader's default queue of 2000, which shows the shared asset was not changed.
        Assert.Equal(3000, r.material.renderQueue);
        Assert.Equal(2000, shared.renderQueue);
    }

    [Fact]
    public void CanSetItOnEveryChildRenderer()
    {
        GameObject go = new GameObject("parent");
        GameObject child = new GameObject("child");
        child.transform.parent = go.transform;
        // The renderer sits on the child only, so the queue can reach it only through the
        // all-children path.
        Renderer r = AddRenderer(child, new Material(Shader.Find("Diffuse")));
        SetRenderQueue queue = go.AddComponent<SetRenderQueue>();
        queue.m_bAllChildren = true;
        queue.m_renderQueue = 3000;
        EngineLoop.Frame();
        Assert.Equal(3000, r.material.renderQueue);
    }
}
