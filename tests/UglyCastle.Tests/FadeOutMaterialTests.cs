/*
 * Checks that FadeOutMaterial fades the alpha of the renderer's own material copy over m_time
 * seconds, leaving the shared material untouched. When the fade ends it disables the renderer and
 * itself, or deactivates the object when m_bAlsoSetInactive is set. Reactivating the object
 * replays the fade, and destroying the object destroys the copy.
 */
using UnityEngine;
using Xunit;

public class FadeOutMaterialTests : EngineTest
{
    private static FadeOutMaterial Make(bool alsoSetInactive)
    {
        GameObject go = new GameObject("fade");
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
        FadeOutMaterial fade = go.AddComponent<FadeOutMaterial>();
        fade.m_time = 1f;
        fade.m_bAlsoSetInactive = alsoSetInactive;
        return fade;
    }

    [Fact]
    public void FadesItsOwnMaterialThenHidesTheRenderer()
    {
        FadeOutMaterial fade = Make(false);
        Material shared = fade.renderer.sharedMaterial;
        RunSeconds(0.5f);
        // With m_time at 1 second, half a second in the alpha is 1 - 0.5 = 0.5, checked to three
        // decimal places.
        Assert.Equal(0.5f, fade.renderer.material.color.a, 3);
        // Only the per-renderer copy fades; the shared material keeps full alpha.
        Assert.Equal(1f, shared.color.a);
        RunSeconds(0.6f);
        Assert.False(fade.renderer.enabled);
        Assert.False(fade.enabled);
    }

    [Fact]
    public void SetInactiveWhenDoneIfAskedAndReplaysWhenActivatedAgain()
    {
        FadeOutMaterial fade = Make(true);
        RunSeconds(1.1f);
        Assert.False(fade.gameObject.activeSelf);
        fade.gameObject.SetActive(true);
        // Reactivation turns the renderer back on, and the fade restarts from full alpha.
        Assert.True(fade.renderer.enabled);
        RunSeconds(0.5f);
        Assert.Equal(0.5f, fade.renderer.material.color.a, 3);
    }

    [Fact]
    public void DestroyingItAfterAFadeDestroysTheMaterialCopy()
    {
        FadeOutMaterial fade = Make(false);
        // One frame lets the fade begin before the material copy is fetched.
        EngineLoop.Frame();
        Material copy = fade.renderer.material;
        Object.Destroy(fade.gameObject);
        EngineLoop.Frame();
        Assert.True(copy == null);
    }
}
