using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>The title scene: its music player (the title, menu and levels each play through one).</summary>
    public static class TitleScene
    {
        public static void Build()
        {
            SceneKit.Build("MusicPlayer", null, go => MenuScene.AddMusicPlayer(go));
        }
    }
}
