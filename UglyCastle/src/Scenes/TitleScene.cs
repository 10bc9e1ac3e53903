using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// The title scene: the title's UI root, bound to the title's view context, with the splash,
    /// the title (Play, Facebook sign-in, the social buttons), the first run's Facebook offer and
    /// the loading panel; and its music player (the title, menu and levels each play through one).
    /// </summary>
    public static class TitleScene
    {
        public static void Build()
        {
            SceneKit.Build("MusicPlayer", null, go => MenuScene.AddMusicPlayer(go));
            GameObject root = SceneKit.Obj("TitleUI", null);
            NguiRootContext view = root.AddComponent<NguiRootContext>();
            MenuScene.Camera(root.transform);

            SceneKit.Build("TitleControl", root.transform, go =>
            {
                TitleControlUI title = go.AddComponent<TitleControlUI>();
                title.View = view;

                // Awake swaps the splash in for the title on a cold start.
                title.m_jalvanexPanel = Panel("SplashPanel", root.transform, false);
                SceneKit.Label("SplashText", title.m_jalvanexPanel.transform, "Splash");

                title.m_titlePanel = Panel("TitlePanel", root.transform, true);
                Transform t = title.m_titlePanel.transform;
                SceneKit.Label("TitleText", t, "UglyCastle");
                title.m_playButton = SceneKit.Button("PlayButton", t, go, "MainMenuPlayButtonPressed");
                title.m_FBSignInButton = SceneKit.Command("FacebookSignInButton", t, "Social.FBSignIn");
                title.m_socialButtons = SceneKit.Obj("SocialButtons", t);
                // On the phone Xbox Live signs in by itself at the start: its button is for Windows.
                SceneKit.Command("XboxSignInButton", title.m_socialButtons.transform, "Social.XBLSignIn").AddComponent<DisableIfWP8>();
                SceneKit.Text("FacebookSignedIn", title.m_socialButtons.transform, "Social.IsFBSignedIn");
                SceneKit.Text("XboxSignedIn", title.m_socialButtons.transform, "Social.IsXBLSignedIn");
                MenuScene.Stack(t, 100f);

                title.m_facebookSignInPanel = Panel("FacebookPanel", root.transform, false);
                Transform f = title.m_facebookSignInPanel.transform;
                SceneKit.Label("FacebookText", f, "Sign in with Facebook to play with your friends?");
                GameObject ok = SceneKit.Command("FacebookOKButton", f, "Social.FBSignIn");
                UIButtonMessage okMessage = ok.AddComponent<UIButtonMessage>();
                okMessage.target = go;
                okMessage.functionName = "FacebookOKButtonPressed";
                SceneKit.Button("FacebookNoThanksButton", f, go, "FacebookNoThanksButtonPressed");
                MenuScene.Stack(f, 100f);

                title.m_loadingPanel = Panel("LoadingPanel", root.transform, false);
                SceneKit.Label("LoadingText", title.m_loadingPanel.transform, "Loading...");
                SocialScenes.AddToTitle(title);
            });
        }

        private static UIPanel Panel(string name, Transform parent, bool active)
        {
            return SceneKit.Obj(name, parent, active).AddComponent<UIPanel>();
        }
    }
}
