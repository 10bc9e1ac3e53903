/*
 * Maps each screen to a clip for the shared music player; map music plays once, the others loop.
 */
using UnityEngine;

public class MusicControl : SingletonResource<MusicControl>
{
	public AudioClip m_titleScreen, m_mapScreen, m_apprenticeMusic;
	public AudioClip[] m_inGameMusic;

	public void TitleMusic() {
		MonoSingleton<MusicPlayer>.Instance.PlayLooping( m_titleScreen );
	}

	public void MapMusic() {
		MonoSingleton<MusicPlayer>.Instance.PlayOnce( m_mapScreen );
	}

	public void InGameMusic() {
		// Integer Random.Range excludes its upper bound, so every array element can be picked.
		MonoSingleton<MusicPlayer>.Instance.PlayLooping( m_inGameMusic[ Random.Range( 0, m_inGameMusic.Length ) ] );
	}

	public void ApprenticeMusic() {
		MonoSingleton<MusicPlayer>.Instance.PlayLooping( m_apprenticeMusic );
	}
}
