using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// The menu scene (the map and its popups), loaded once and kept: the main UI root with its
    /// view model, the popup manager, and the music player that the map and the levels play
    /// through.
    /// </summary>
    public static class MenuScene
    {
        public static void Build()
        {
            GameObject root = SceneKit.Obj("MainUI", null);
            NguiRootContext view = root.AddComponent<NguiRootContext>();
            Camera(root.transform);
            GameObject popups = SceneKit.Obj("PopupManager", root.transform, false);

            // The view model comes first: the popups and everything bound under the root read its
            // context when they wake.
            SceneKit.Build("ViewModel", null, go =>
            {
                go.AddComponent<ViewModel>().View = view;
                AddMusicPlayer(SceneKit.Obj("MusicPlayer", go.transform));
            });

            PopupManager popupManager = popups.AddComponent<PopupManager>();
            popupManager.m_screenDimFront = SceneKit.Obj("ScreenDim", popups.transform, false);
            popupManager.m_inputBlocker = SceneKit.Obj("InputBlocker", popups.transform, false);
            SceneKit.Collider(popupManager.m_inputBlocker, 10000f, 10000f);
            popups.SetActive(true);
        }

        /// <summary>A UI root's camera, which also takes the screen's touches.</summary>
        public static Camera Camera(Transform root)
        {
            GameObject go = SceneKit.Obj("Camera", root);
            Camera camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = Screen.height / 2f;
            go.transform.localPosition = new Vector3(0f, 0f, -100f);
            go.AddComponent<UICamera>();
            return camera;
        }

        /// <summary>The music player's two channels, between which it crossfades.</summary>
        public static void AddMusicPlayer(GameObject go)
        {
            MusicPlayer player = go.AddComponent<MusicPlayer>();
            player.ch1 = go.AddComponent<AudioSource>();
            player.ch2 = go.AddComponent<AudioSource>();
        }
    }
}
