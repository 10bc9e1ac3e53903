/*
 * Plays music on two audio sources, crossfading from the active one, m_audio, to the other when a
 * new track starts over playing music. m_trackList rotates: each played clip is dequeued and
 * enqueued again, and Update starts the next one when a track ends. FadeOut arms the timer and
 * flag; Update then fades the old source by the squared time fraction, raises the new one by the
 * rest, and makes the new one active at zero. Starts are skipped while the music option is off.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicPlayer : MonoSingleton<MusicPlayer>
{
	private Queue<AudioClip> m_trackList = new Queue<AudioClip>();
	public float m_fadeOutTime = 1f;

	private float m_timer = 0f;
	// The length of the fade that runs, which the volume falls over.
	private float m_fadeTime = 1f;
	/// <summary>
	/// Real time of the previous Update; fades use unscaled time, so they still run when
	/// Time.timeScale is zero.
	/// </summary>
	private float m_timeStamp = 0f;
	private bool m_bFadeRequested = false;

	/// <summary>
	/// Set when the last fade was a plain stop; Update then neither fades in a source nor plays the
	/// next queued track.
	/// </summary>
	private bool m_bStopped = false;

	public AudioSource ch1;
	public AudioSource ch2;
	private AudioSource m_audio;

	protected override void Awake()
	{
		base.Awake();
		m_audio = ch1;
	}

	private void Start()
	{
		JALVANEXOptionsHandler.sMusicSettingChanged += MusicSettingChanged;
	}

	/// <summary>
	/// A stop asked for while a fade runs is ignored, so the first request's time wins; a crossfade
	/// asked for then starts from the track that was coming in. A negative time uses m_fadeOutTime.
	/// </summary>
	public void FadeOut(bool bStop = true, float fadeTime = -1) {
		if (m_bFadeRequested && bStop) {
			return;
		}
		if (m_bFadeRequested && !m_bStopped) {
			m_audio.Stop();
			m_audio = Incoming;
		}

		m_bFadeRequested = true;
		if (fadeTime < 0) {
			m_timer = m_fadeOutTime;
		} else {
			m_timer = fadeTime;
		}
		m_fadeTime = m_timer;

		m_bStopped = bStop;

		if (!m_bStopped) {
			AudioSource audio = (m_audio == ch1) ? ch2 : ch1;
			PlayNextTrack(audio);
			// Set after PlayNextTrack, which sets volume to 1, so the new track starts silent.
			audio.volume = 0f;
		}
	}

	public void PlayClips(AudioClip[] clips, bool bRandomize)
	{
		m_trackList.Clear();
		List<AudioClip> clipList = new List<AudioClip>(clips);

		if (bRandomize) {
			clipList.Shuffle(true);
		}

		while (clipList.Count > 0) {
			m_trackList.Enqueue(clipList[0]);
			clipList.RemoveAt(0);
		}

		// Over playing music the first queued clip crossfades in; otherwise it starts at once.
		if(m_audio.isPlaying)
		{
			FadeOut(false, -1f);
		}
		else
		{
			m_audio.loop = false;
			PlayNextTrack();
		}
	}

	public void PlayNextTrack()
	{
		if(!JALVANEXOptionsHandler.IsMusicOn) return;

		m_timer = 0f;
		PlayNextTrack(m_audio);
	}

	private void PlayNextTrack(AudioSource source) {
		if(!JALVANEXOptionsHandler.IsMusicOn) return;

		AudioClip track = m_trackList.Dequeue();
		source.clip = track;
		source.volume = 1f;
		source.Play();
		m_bStopped = false;
		// With clips A, B, C, playing A leaves the queue B, C, A.
		m_trackList.Enqueue(track);
	}

	// The source whose track plays once the running crossfade ends.
	private AudioSource Incoming {
		get { return m_bFadeRequested && !m_bStopped ? ((m_audio == ch1) ? ch2 : ch1) : m_audio; }
	}

	public void PlayLooping(AudioClip clip)
	{
		// Compared with the incoming clip, so asking again for the track fading in does not
		// restart it.
		if (clip != Incoming.clip) {
			m_trackList.Clear();
			m_trackList.Enqueue(clip);
			m_timer = 0f;
			if (m_audio.isPlaying) {
				FadeOut(false, -1f);
				AudioSource audio = (m_audio == ch1) ? ch2 : ch1;
				audio.loop = true;
			} else {
				PlayNextTrack();
				m_audio.loop = true;
			}
		} else {
			if (!m_audio.isPlaying) {
				PlayNextTrack();
				m_audio.loop = true;
			}
		}
	}

	public void PlayOnce(AudioClip clip)
	{
		if (clip != Incoming.clip) {
			m_trackList.Clear();
			m_trackList.Enqueue(clip);
			m_timer = 0f;
			if (m_audio.isPlaying) {
				FadeOut(false, -1f);
				AudioSource audio = (m_audio == ch1) ? ch2 : ch1;
				audio.loop = false;
			} else {
				PlayNextTrack();
				m_audio.loop = false;
			}
			// Emptying the queue keeps Update from replaying the clip; with music off it stays
			// queued so MusicSettingChanged can start it.
			if(JALVANEXOptionsHandler.IsMusicOn)
			{
				m_trackList.Clear();
			}
		}
	}

	public void ResumeCurrentTrack()
	{
		if(!JALVANEXOptionsHandler.IsMusicOn) return;

		m_audio.Play();
		m_audio.volume = 1f;
		m_bStopped = false;
		m_timer = 0f; //precaution
	}

	public void MusicSettingChanged()
	{
		if(JALVANEXOptionsHandler.IsMusicOn)
		{
			//restart music
			if(m_trackList.Count > 0 && !m_audio.isPlaying)
			{
				PlayNextTrack();

				if (!m_audio.loop && m_trackList.Count == 1) {
					m_trackList.Clear();
				}
			}
		}
		else
		{
			//stop music
			if(m_audio.isPlaying)
			{
				m_audio.Stop();
				AudioSource audio = (m_audio == ch1) ? ch2 : ch1;

				if(audio.isPlaying)
				{
					audio.Stop();
					m_audio = audio; //precaution
				}

				if(m_trackList.Count == 0)
				{
					// Keeps the stopped clip queued so music can restart when turned back on.
					m_trackList.Enqueue(m_audio.clip);
				}
			}
		}
	}

	private void Update()
	{
		//fading out
		if(m_audio.isPlaying && m_bFadeRequested)
		{
			AudioSource newAudio = (m_audio == ch1) ? ch2 : ch1;
			AudioSource oldAudio = (m_audio == ch1) ? ch1 : ch2;

			m_timer = Mathf.Max(0f, m_timer - (Time.realtimeSinceStartup - m_timeStamp));

			// With m_fadeTime 1 and 0.5 s left, the old volume is 0.25 and the new 0.75.
			float volume = m_timer / m_fadeTime;
			volume *= volume;

			oldAudio.volume = volume;

			if (!m_bStopped) {
				newAudio.volume = 1f - volume;
			}

			if (volume <= 0f) {
				m_bFadeRequested = false;

				oldAudio.Stop();

				if (!m_bStopped) {
					m_audio = newAudio;
				}
			}
		}
		else if(m_trackList.Count > 0 && !m_audio.isPlaying && JALVANEXOptionsHandler.IsMusicOn && !m_bStopped)
		{
			PlayNextTrack();
		}

		m_timeStamp = Time.realtimeSinceStartup;
	}
}
