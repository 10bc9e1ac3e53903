// Stand-ins for Unity's AudioClip and AudioSource: nothing is heard; the play state and time
// advance with the frame loop.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                length = (float)lengthSamples / frequency
            };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float pitch = 1f;
        public float pan;
        public float time;
        private float m_oneShotLeft;
        private bool m_playing;
        private bool m_paused;

        public bool isPlaying
        {
            get { return (m_playing && !m_paused) || m_oneShotLeft > 0f; }
        }

        internal override void OnEngineAwake()
        {
            if (playOnAwake && clip != null && enabled)
            {
                Play();
            }
        }

        public void Play()
        {
            m_playing = clip != null;
            m_paused = false;
            time = 0f;
        }

        public void Play(ulong delay)
        {
            Play();
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            PlayOneShot(oneShot, 1f);
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot != null)
            {
                m_oneShotLeft = Mathf.Max(m_oneShotLeft, oneShot.length);
            }
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
            m_oneShotLeft = 0f;
            time = 0f;
        }

        public void Pause()
        {
            m_paused = true;
        }

        internal override void OnEngineDisable()
        {
            Stop();
        }

        internal override void EngineFrame(float deltaTime)
        {
            m_oneShotLeft = Mathf.Max(0f, m_oneShotLeft - deltaTime * pitch);
            if (!m_playing || m_paused || clip == null)
            {
                return;
            }
            time += deltaTime * pitch;
            if (time >= clip.length)
            {
                if (loop && clip.length > 0f)
                {
                    time %= clip.length;
                }
                else
                {
                    m_playing = false;
                    time = 0f;
                }
            }
        }
    }
}
