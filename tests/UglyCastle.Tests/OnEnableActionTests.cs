/*
 * Checks that an OnEnableAction, when its object is enabled, switches its listed objects and
 * scripts to its m_bActivate value and sends the named message either way. Enable configures the
 * action on an inactive holder so OnEnable runs only once its fields are set, and it puts a null
 * in each list.
 */
using UnityEngine;
using Xunit;

public class OnEnableActionTests : EngineTest
{
    private static BasicSound SilentSound(bool enabled)
    {
        GameObject go = new GameObject("sound");
        AudioSource source = go.AddComponent<AudioSource>();
        BasicSound sound = go.AddComponent<BasicSound>();
        // Off, so the sound plays only because of the Play message.
        sound.m_playOnEnable = false;
        sound.enabled = enabled;
        // A one-second mono clip: 44100 samples at 44100 Hz.
        source.clip = AudioClip.Create("clip", 44100, 1, 44100, false, false);
        return sound;
    }

    private static void Enable(bool activate, GameObject target, BasicSound sound)
    {
        GameObject holder = new GameObject("holder");
        holder.SetActive(false);
        OnEnableAction action = holder.AddComponent<OnEnableAction>();
        action.m_bActivate = activate;
        action.m_gameObjects = new[] { target, null };
        action.m_scripts = new MonoBehaviour[] { sound, null };
        action.m_invokeMethod = "Play";
        holder.SetActive(true);
    }

    [Fact]
    public void SwitchesListedObjectsAndScriptsOnAndSendsTheMessage()
    {
        GameObject target = new GameObject("target");
        target.SetActive(false);
        BasicSound sound = SilentSound(false);
        Enable(true, target, sound);
        EngineLoop.Frame();
        Assert.True(target.activeSelf);
        Assert.True(sound.enabled);
        Assert.True(sound.audio.isPlaying);
    }

    [Fact]
    public void FalseSwitchesThemOffButStillSendsTheMessage()
    {
        GameObject target = new GameObject("target");
        BasicSound sound = SilentSound(true);
        // Switching off takes effect at once, with no frame run.
        Enable(false, target, sound);
        Assert.False(target.activeSelf);
        Assert.False(sound.enabled);
        Assert.True(sound.audio.isPlaying);
    }
}
