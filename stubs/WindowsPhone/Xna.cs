// Stand-in for XNA's FrameworkDispatcher and MediaPlayer on the phone: no other app plays music here
// unless the host says so, and the media state never changes.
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

#pragma warning disable CS0067 // raised when the media state changes, which it never does here
        public static event EventHandler<EventArgs> MediaStateChanged;
#pragma warning restore CS0067
    }
}
