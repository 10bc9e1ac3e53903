using UnityEngine;
using Xunit;

public class ResetParticleSystemTests : EngineTest
{
    [Fact]
    public void LevelResetRestartsTheParticles()
    {
        GameObject fx = new GameObject("fx");
        ParticleSystem particles = fx.AddComponent<ParticleSystem>();
        fx.AddComponent<ResetParticleSystem>().m_ps = particles;
        particles.Play();
        RunSeconds(1f);
        particles.Stop();
        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
        Assert.True(particles.isPlaying);
    }
}
