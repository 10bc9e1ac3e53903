/*
 * Checks that BasicSound starts its AudioSource on enable only while
 * JALVANEXOptionsHandler.IsSFXOn is true. A looping sound must start and stop as that setting
 * flips, until Stop is called or the object is destroyed, and an SFXCountCap that refuses
 * permission must keep the sound silent. Make adds every component while the object is inactive,
 * so the sound's enable runs only once everything is configured. Dispose turns effects back on
 * because the setting is static and would otherwise carry into later tests.
 */
using UnityEngine;
using Xunit;

public class BasicSoundTests : EngineTest
{
    /// <summary>
    /// Capped sounds all join the VO group; StaysSilentWhenItsCapGroupRefusesIt expects the third
    /// one made in that group to be refused.
    /// </summary>
    private static BasicSound Make(bool loop, bool capped)
    {
        GameObject go = new GameObject("sound");
        go.SetActive(false);
        if (capped)
        {
            go.AddComponent<SFXCountCap>().m_capGroup = SFXCountCap.eCapGroups.VO;
        }
        AudioSource source = go.AddComponent<AudioSource>();
        // 44100 samples at 44100 Hz, mono, make a one-second clip, so a half-second run still
        // finds it playing.
        source.clip = AudioClip.Create("clip", 44100, 1, 44100, false, false);
        source.loop = loop;
        // Playback is left entirely to BasicSound rather than to the AudioSource itself.
        source.playOnAwake = false;
        BasicSound sound = go.AddComponent<BasicSound>();
        go.SetActive(true);
        return sound;
    }

    public override void Dispose()
    {
        JALVANEXOptionsHandler.IsSFXOn = true;
        base.Dispose();
    }

    [Fact]
    public void PlaysOnEnableOnlyWhileSfxIsOn()
    {
        BasicSound sound = Make(false, false);
        RunSeconds(0.5f);
        Assert.True(sound.audio.isPlaying);
        JALVANEXOptionsHandler.IsSFXOn = false;
        // Deactivating and reactivating re-runs the enable path with effects off.
        sound.gameObject.SetActive(false);
        sound.gameObject.SetActive(true);
        EngineLoop.Frame();
        Assert.False(sound.audio.isPlaying);
    }

    [Fact]
    public void LoopingSoundFollowsTheSfxSettingUntilStopped()
    {
        BasicSound sound = Make(true, false);
        JALVANEXOptionsHandler.IsSFXOn = false;
        Assert.False(sound.audio.isPlaying);
        JALVANEXOptionsHandler.IsSFXOn = true;
        Assert.True(sound.audio.isPlaying);
        sound.Stop();
        // After Stop, flipping the setting off and on again must not restart the loop.
        JALVANEXOptionsHandler.IsSFXOn = false;
        JALVANEXOptionsHandler.IsSFXOn = true;
        Assert.False(sound.audio.isPlaying);
    }

    [Fact]
    public void DestroyedLoopingSoundNoLongerFollowsTheSetting()
    {
        BasicSound sound = Make(true, false);
        // The source is kept beforehand because the sound component is gone once its object is
        // destroyed.
        AudioSource source = sound.audio;
        JALVANEXOptionsHandler.IsSFXOn = false;
        Object.Destroy(sound.gameObject);
        // One frame lets Destroy take effect before the setting flips back on.
        EngineLoop.Frame();
        JALVANEXOptionsHandler.IsSFXOn = true;
        Assert.False(source.isPlaying);
    }

    [Fact]
    public void StaysSilentWhenItsCapGroupRefusesIt()
    {
        Make(false, true);
        Make(false, true);
        BasicSound refused = Make(false, true);
        Assert.False(refused.GetComponent<SFXCountCap>().HasPermission);
        Assert.False(refused.audio.isPlaying);
    }
}
