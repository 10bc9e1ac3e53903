/*
 * Checks that UVScroll moves texture offsets at a steady rate and wraps them by one, either on
 * every material of its renderer or on one given material and channel.
 */
using UnityEngine;
using Xunit;

public class UVScrollTests : EngineTest
{
    [Fact]
    public void ScrollsEveryMaterialOfItsRendererAndWrapsByOne()
    {
        GameObject go = new GameObject("scroll");
        Renderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterials = new[] { new Material(Shader.Find("Diffuse")), new Material(Shader.Find("Diffuse")) };
        UVScroll scroll = go.AddComponent<UVScroll>();
        scroll.m_xScrollRate = 0.75f;
        scroll.m_yScrollRate = -0.25f;
        // After one second x is 0.75 and y is -0.25, which wraps by one to 0.75.
        RunSeconds(1f);
        Assert.Equal(0.75f, r.materials[1].GetTextureOffset("_MainTex").x, 3);
        Assert.Equal(0.75f, r.materials[1].GetTextureOffset("_MainTex").y, 3);
        // After two seconds x reaches 1.5 and y reaches -0.5, and both wrap to 0.5; this time the
        // first material is checked.
        RunSeconds(1f);
        Assert.Equal(0.5f, r.materials[0].GetTextureOffset("_MainTex").x, 3);
        Assert.Equal(0.5f, r.materials[0].GetTextureOffset("_MainTex").y, 3);
    }

    [Fact]
    public void ScrollsTheGivenMaterialInsteadOfARenderer()
    {
        UVScroll scroll = new GameObject("scroll").AddComponent<UVScroll>();
        // No renderer is added here, so the material and channel set on the component are what
        // gets scrolled.
        scroll.m_mat = new Material(Shader.Find("Diffuse"));
        scroll.m_texChannel = "_BumpMap";
        scroll.m_xScrollRate = 0.25f;
        RunSeconds(1f);
        Assert.Equal(0.25f, scroll.m_mat.GetTextureOffset("_BumpMap").x, 3);
    }
}
