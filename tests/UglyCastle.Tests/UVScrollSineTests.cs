/*
 * Checks that UVScrollSine moves a renderer's main texture offset along a sine on each axis.
 */
using UnityEngine;
using Xunit;

public class UVScrollSineTests : EngineTest
{
    [Fact]
    public void SwaysTheOffsetAlongASine()
    {
        GameObject go = new GameObject("sway");
        Renderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = new Material(Shader.Find("Diffuse"));
        UVScrollSine sway = go.AddComponent<UVScrollSine>();
        sway.m_xScrollRate = Mathf.PI / 2f;
        sway.m_xScrollAmount = 0.2f;
        sway.m_yScrollRate = Mathf.PI * 1.5f;
        sway.m_yScrollAmount = 0.1f;
        // After one second the expected offsets are amount times the sine of rate times time:
        // 0.2·sin(π/2) = 0.2 and 0.1·sin(1.5π) = -0.1.
        RunSeconds(1f);
        Assert.Equal(0.2f, r.material.GetTextureOffset("_MainTex").x, 3);
        Assert.Equal(-0.1f, r.material.GetTextureOffset("_MainTex").y, 3);
    }
}
