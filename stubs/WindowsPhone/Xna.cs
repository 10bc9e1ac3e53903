// Stand-in for XNA's FrameworkDispatcher and MediaPlayer on the phone: no other app plays music here
// unless the host says so, and the media state changes when the host starts or stops that music.
using System;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        /// <summary>Runs XNA's pending framework events; with no media playing there are none.</summary>
        public static void Update()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public static class MediaPlayer
    {
        /// <summary>The host's part: set while another app's music plays.</summary>
        public static bool OtherMusicPlaying;

        /// <summary>True while no other app's music is playing.</summary>
        public static bool GameHasControl
        {
            get { return !OtherMusicPlaying; }
        }

        public static event EventHandler<EventArgs> MediaStateChanged;

        /// <summary>The host's part: the phone's own music player starts or stops another app's music.</summary>
        public static void ChangeOtherMusic(bool playing)
        {
            OtherMusicPlaying = playing;
            if (MediaStateChanged != null)
            {
                MediaStateChanged(null, EventArgs.Empty);
            }
        }
    }
}
