/*
 * Checks that FXKeepAliveWithSound keeps its object alive while its AudioSource plays or a
 * ParticleSystem emits, and destroys the object once neither does. With m_bOnlyDisable set, it
 * deactivates the object instead of destroying it. A playing sound does not count while effects
 * are off. Dispose turns effects back on because the setting is static.
 */
using UnityEngine;
using Xunit;

public class FXKeepAliveWithSoundTests : EngineTest
{
    public override void Dispose()
    {
        JALVANEXOptionsHandler.IsSFXOn = true;
        base.Dispose();
    }

    private static GameObject WithOneSecondSound()
    {
        GameObject go = new GameObject("fx");
        AudioSource source = go.AddComponent<AudioSource>();
        // 44100 samples at 44100 Hz make a one-second clip.
        source.clip = AudioClip.Create("clip", 44100, 1, 44100, false, false);
        source.Play();
        go.AddComponent<FXKeepAliveWithSound>();
        return go;
    }

    [Fact]
    public void LivesWhileItsSoundPlaysThenDestroysItself()
    {
        GameObject fx = WithOneSecondSound();
        RunSeconds(0.5f);
        Assert.True(fx != null);
        // After 0.5 + 0.6 = 1.1 seconds the clip has ended, so the object must be destroyed.
        RunSeconds(0.6f);
        Assert.True(fx == null);
    }

    [Fact]
    public void EmittingParticlesKeepItAndOnlyDisableHidesIt()
    {
        GameObject fx = new GameObject("fx");
        ParticleSystem particles = fx.AddComponent<ParticleSystem>();
        particles.Play();
        SFXCountCap cap = fx.AddComponent<SFXCountCap>();
        fx.AddComponent<FXKeepAliveWithSound>().m_bOnlyDisable = true;
        RunSeconds(0.5f);
        Assert.True(fx.activeSelf);
        // The object stays active while particles emit, yet its SFXCountCap is expected to be
        // disabled by then.
        Assert.False(cap.enabled);
        // Stopping emission is what releases the object; with m_bOnlyDisable it is deactivated
        // rather than destroyed.
        particles.enableEmission = false;
        EngineLoop.Frame();
        Assert.True(fx != null);
        Assert.False(fx.activeSelf);
    }

    [Fact]
    public void PlayingSoundDoesNotKeepItWhileSfxIsOff()
    {
        JALVANEXOptionsHandler.IsSFXOn = false;
        GameObject fx = WithOneSecondSound();
        EngineLoop.Frame();
        // With effects off, one frame is enough for the object to go even though its sound is
        // playing.
        Assert.True(fx == null);
    }
}
