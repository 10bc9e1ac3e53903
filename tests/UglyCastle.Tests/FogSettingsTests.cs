/*
 * Checks that FogSettings, on enable, replaces scene materials' shaders with fog variants matching
 * m_mode and turns Unity's own fog off. With m_bHWFog set, it instead copies the colour, mode and
 * distances into RenderSettings. Make sets every field while the object is inactive, so the enable
 * sees them.
 */
using UnityEngine;
using Xunit;

public class FogSettingsTests : EngineTest
{
    private static FogSettings Make(FogMode mode, bool hardwareFog)
    {
        GameObject go = new GameObject("fog");
        go.SetActive(false);
        FogSettings fog = go.AddComponent<FogSettings>();
        fog.m_mode = mode;
        fog.m_bHWFog = hardwareFog;
        fog.m_color = Color.red;
        fog.m_startDistance = 10f;
        fog.m_endDistance = 20f;
        go.SetActive(true);
        return fog;
    }

    [Theory]
    [InlineData(FogMode.Linear, "DiffuseFogLinear")]
    [InlineData(FogMode.Exponential, "DiffuseFogExp")]
    [InlineData(FogMode.ExponentialSquared, "DiffuseFogExp2")]
    public void SetsTheCustomFogAndSwapsSceneShadersForFogOnes(FogMode mode, string diffuseFog)
    {
        Renderer r = new GameObject("wall").AddComponent<MeshRenderer>();
        Material diffuse = new Material(Shader.Find("Diffuse"));
        // Two materials on one renderer: the diffuse one is mapped according to the mode, and the
        // specular one maps to linear fog for every mode in the data.
        r.sharedMaterials = new[] { diffuse, new Material(Shader.Find("Specular")) };
        Make(mode, false);
        // Without hardware fog, Unity's built-in fog is left off.
        Assert.False(RenderSettings.fog);
        Assert.Equal(diffuseFog, r.materials[0].shader.name);
        Assert.Equal("SpecFogLinear", r.materials[1].shader.name);
        // The swap goes to the renderer's material copies, so the original diffuse material keeps
        // its shader.
        Assert.Equal("Diffuse", diffuse.shader.name);
    }

    [Fact]
    public void HardwareFogTakesTheSettingsWhenAsked()
    {
        Make(FogMode.Exponential, true);
        Assert.True(RenderSettings.fog);
        Assert.Equal(Color.red, RenderSettings.fogColor);
        Assert.Equal(FogMode.Exponential, RenderSettings.fogMode);
        // The end distance of 20 set in Make reaches RenderSettings unchanged.
        Assert.Equal(20f, RenderSettings.fogEndDistance);
    }
}
