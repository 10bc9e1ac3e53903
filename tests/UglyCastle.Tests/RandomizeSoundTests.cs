using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Builds RandomizeSound objects inactive, so the clip array is filled before the component starts,
/// then checks three things: clips are picked at random from the whole selection, a looping sound
/// starts and stops with the SFX setting, and a sound stays silent when its SFXCountCap group has
/// no room. Dispose turns SFX back on because the setting is static and would otherwise carry into
/// later tests.
/// </summary>
public class RandomizeSoundTests : EngineTest
{
    private static RandomizeSound Make(bool loop, int clips)
    {
        GameObject go = new GameObject("sound");
        // The object stays inactive while its components are set up, so the selection exists
        // before enable-time code runs; activating it at the end starts the sound.
        go.SetActive(false);
        go.AddComponent<AudioSource>().loop = loop;
        RandomizeSound sound = go.AddComponent<RandomizeSound>();
        sound.m_SoundSelection = new AudioClip[clips];
        for (int i = 0; i < clips; i++)
        {
            // Each clip is one second long: 44100 samples at 44100 Hz, mono.
            sound.m_SoundSelection[i] = AudioClip.Create("clip" + i, 44100, 1, 44100, false, false);
        }
        go.SetActive(true);
        return sound;
    }

    public override void Dispose()
    {
        JALVANEXOptionsHandler.IsSFXOn = true;
        base.Dispose();
    }

    [Fact]
    public void PlaysClipsPickedFromTheWholeSelection()
    {
        RandomizeSound sound = Make(false, 3);
        EngineLoop.Frame();
        Assert.True(sound.audio.isPlaying);
        var picked = new HashSet<AudioClip>();
        // A hundred draws from three clips make missing one by chance vanishingly unlikely, about
        // 3 × (2/3)^100, so a gap in the set means a clip is never chosen.
        for (int i = 0; i < 100; i++)
        {
            sound.Play();
            picked.Add(sound.audio.clip);
        }
        Assert.Equal(new HashSet<AudioClip>(sound.m_SoundSelection), picked);
    }

    [Fact]
    public void LoopingSoundFollowsTheSfxSettingUntilStopped()
    {
        RandomizeSound sound = Make(true, 1);
        JALVANEXOptionsHandler.IsSFXOn = false;
        Assert.False(sound.audio.isPlaying);
        JALVANEXOptionsHandler.IsSFXOn = true;
        Assert.True(sound.audio.isPlaying);
        // After Stop, toggling SFX off and on again must not restart the loop.
        sound.Stop();
        JALVANEXOptionsHandler.IsSFXOn = false;
        JALVANEXOptionsHandler.IsSFXOn = true;
        Assert.False(sound.audio.isPlaying);
    }

    [Fact]
    public void StaysSilentWhenItsCapGroupRefusesIt()
    {
        RandomizeSound refused = null;
        // Three VO-capped sounds are made in a row. SFXCountCapTests shows the VO group admits
        // only one, so the last sound is refused.
        for (int i = 0; i < 3; i++)
        {
            GameObject go = new GameObject("sound");
            go.SetActive(false);
            go.AddComponent<SFXCountCap>().m_capGroup = SFXCountCap.eCapGroups.VO;
            go.AddComponent<AudioSource>();
            refused = go.AddComponent<RandomizeSound>();
            refused.m_SoundSelection = new[] { AudioClip.Create("clip", 44100, 1, 44100, false, false) };
            go.SetActive(true);
        }
        Assert.False(refused.audio.isPlaying);
    }
}
