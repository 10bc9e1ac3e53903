using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// The host's part of the game's scenes and Resources: what Unity would load from the game's
    /// assets is built here, by name, when the scripts ask for it.
    /// </summary>
    public static class GameScenes
    {
        public static void Register()
        {
            GameResources.Register();
            Application.RegisterLevel("TitleScene", TitleScene.Build);
            ContextText.Register();
            Application.RegisterLevel("empty", () => { });
            Application.RegisterLevel("MenuScene", MenuScene.Build);
            Application.RegisterLevel("HUD", HudScene.Build);
            LevelScenes.Register();
        }
    }
}
