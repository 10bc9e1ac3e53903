using UnityEngine;
using Xunit;

public class ResetParticleSystemTests : EngineTest
{
    [Fact]
    public void LevelResetClearsAndRestartsTheParticles()
    {
        GameObject fx = new GameObject("fx");
        ParticleSystem particles = fx.AddComponent<ParticleSystem>();
        fx.AddComponent<ResetParticleSystem>().m_ps = particles;
        particles.Play();
        RunSeconds(1f);
        particles.Stop();
        Assert.True(particles.particleCount > 0);
        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
        Assert.Equal(0, particles.particleCount);
        Assert.True(particles.isPlaying);
    }
}
