/*
 * Checks the options handler's music and sound-effect switches. Each switch is saved to
 * PlayerPrefs as "music" or "sfx", read back at start-up and announced through the static change
 * delegates once per real change. Music also follows the player's own media playback and
 * application pause, without touching the saved setting. The delegates and the fake MediaPlayer
 * flag are static, so each test sets them after start-up and Dispose clears them.
 */
using Microsoft.Xna.Framework.Media;
using UnityEngine;
using Xunit;

public class JALVANEXOptionsHandlerTests : PluginTest
{
    private int m_musicChanges;
    private int m_sfxChanges;

    public JALVANEXOptionsHandlerTests()
    {
        JALVANEXOptionsHandler.CreateInstance();
        // The counters are attached only after the first frame, so the handler's start-up is not
        // counted and only the changes a test makes are.
        EngineLoop.Frame();
        JALVANEXOptionsHandler.sMusicSettingChanged = () => m_musicChanges++;
        JALVANEXOptionsHandler.sSfxSettingChanged = () => m_sfxChanges++;
    }

    public override void Dispose()
    {
        JALVANEXOptionsHandler.sMusicSettingChanged = null;
        JALVANEXOptionsHandler.sSfxSettingChanged = null;
        MediaPlayer.OtherMusicPlaying = false;
        base.Dispose();
    }

    [Fact]
    public void SettingsAreSavedAndAnnouncedOncePerChange()
    {
        JALVANEXOptionsHandler.IsMusicOn = false;
        // The repeated false is no change, which is why the music count below is 1 and not 2.
        JALVANEXOptionsHandler.IsMusicOn = false;
        JALVANEXOptionsHandler.IsSFXOn = false;
        Assert.False(JALVANEXOptionsHandler.IsMusicOn);
        Assert.False(JALVANEXOptionsHandler.IsSFXOn);
        // A default of 1 is passed, so reading 0 proves the value was written rather than missing.
        Assert.Equal(0, PlayerPrefs.GetInt("music", 1));
        Assert.Equal(0, PlayerPrefs.GetInt("sfx", 1));
        Assert.Equal(1, m_musicChanges);
        Assert.Equal(1, m_sfxChanges);
    }

    [Fact]
    public void SavedSettingsAreReadAtStart()
    {
        PlayerPrefs.SetInt("music", 0);
        PlayerPrefs.SetInt("sfx", 0);
        // Reset clears the running objects but leaves the prefs set above, so the new instance
        // must pick them up.
        EngineLoop.Reset();
        JALVANEXOptionsHandler.CreateInstance();
        EngineLoop.Frame();
        Assert.False(JALVANEXOptionsHandler.IsMusicOn);
        Assert.False(JALVANEXOptionsHandler.IsSFXOn);
    }

    [Fact]
    public void UsersOwnMusicSilencesTheGameMusicWhileItPlays()
    {
        MediaPlayer.OtherMusicPlaying = true;
        // The bridge reads MediaPlayer.OtherMusicPlaying when told the state changed, turning game
        // music off while other music plays and back on afterwards, which makes two announcements.
        JALVANEXMetroBridge.Instance.OnMusicStateChanged();
        Assert.False(JALVANEXOptionsHandler.IsMusicOn);
        Assert.Equal(1, m_musicChanges);

        MediaPlayer.OtherMusicPlaying = false;
        JALVANEXMetroBridge.Instance.OnMusicStateChanged();
        Assert.True(JALVANEXOptionsHandler.IsMusicOn);
        Assert.Equal(2, m_musicChanges);
    }

    [Fact]
    public void PauseSilencesMusicUntilResumeWithoutChangingTheSetting()
    {
        EngineLoop.SendToAll("OnApplicationPause", true);
        Assert.False(JALVANEXOptionsHandler.IsMusicOn);
        EngineLoop.SendToAll("OnApplicationPause", false);
        Assert.True(JALVANEXOptionsHandler.IsMusicOn);
        Assert.Equal(2, m_musicChanges);
        // Pause and resume count as two changes, yet the saved setting stays 1.
        Assert.Equal(1, PlayerPrefs.GetInt("music", 1));
    }
}
