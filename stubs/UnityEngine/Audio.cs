// Stand-ins for Unity's AudioClip and AudioSource: nothing is heard; the play state and time
// advance with the frame loop.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// Keeps only the name and length; channels, frequency and samples, which Unity's clip
        /// reports, are dropped.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return new AudioClip
            {
                name = name,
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
        public float pan;
        public float time;
        private bool m_playing;

        public bool isPlaying
        {
            get { return m_playing; }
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
            time = 0f;
        }

        public void Stop()
        {
            m_playing = false;
            time = 0f;
        }

        internal override void OnEngineDisable()
        {
            Stop();
        }

        internal override void EngineFrame(float deltaTime)
        {
            if (!m_playing || clip == null)
            {
                return;
            }
            time += deltaTime;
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
