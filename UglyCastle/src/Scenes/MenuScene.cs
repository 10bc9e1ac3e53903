using System.Collections.Generic;
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// The menu scene (the map and its popups), loaded once and kept: the main UI root with its
    /// view model, the map (an area per background of the levels, a node per level of the levels
    /// CSV, the player's marker), the menu's buttons and settings drawer, the popup manager with
    /// its panels on a root of its own (they also show over the HUD), and the music player that
    /// the map and the levels play through.
    /// </summary>
    public static class MenuScene
    {
        /// <summary>How far apart the level nodes stand on the map, one above the other.</summary>
        private const float kLevelSpacing = 150f;

        public static void Build()
        {
            GameObject root = SceneKit.Obj("MainUI", null);
            NguiRootContext view = root.AddComponent<NguiRootContext>();
            Camera(root.transform);
            GameObject popups = SceneKit.Obj("Popups", null, false);

            // The view model comes first: the popups and everything bound under the root read its
            // context when they wake.
            ViewModel viewModel = null;
            SceneKit.Build("ViewModel", null, go =>
            {
                viewModel = go.AddComponent<ViewModel>();
                viewModel.View = view;
                AddMusicPlayer(SceneKit.Obj("MusicPlayer", go.transform));
            });

            // The settings drawer stands before the map, so that a popup the map opens as it switches
            // on is switched on after the drawer's ExitToTitleButton and takes Back from it.
            GameObject drawer = SceneKit.Obj("SettingsDrawer", root.transform);
            MapControlUI map = Map(root.transform, viewModel);
            Menu(root.transform, viewModel, map, drawer);
            BoostScenes.AddToMap();
            StoreScenes.AddToMap(root.transform, viewModel);
            SocialScenes.AddToMap(root.transform, viewModel);
            Popups(popups);
        }

        /// <summary>
        /// The map: an area per background of the levels (LevelsManager's backgrounds, each up to
        /// its last level), holding a node per level of the CSV with the path the marker walks to
        /// it; the marker stands on the map beside the areas.
        /// </summary>
        private static MapControlUI Map(Transform root, ViewModel viewModel)
        {
            LevelsManager levels = SingletonResource<LevelsManager>.Instance;
            int numLevels = levels.GetContext().NumLevels;
            MapControlUI map = null;
            SceneKit.Build("Map", root, go =>
            {
                map = go.AddComponent<MapControlUI>();
                map.m_zoomAmount = 1f;
                map.m_playerMarkerMoveTime = 1f;
                map.m_mapPanel = SceneKit.Obj("MapPanel", go.transform);
                map.m_mapPanel.AddComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 1200f, 700f);

                List<MapArea> areas = new List<MapArea>();
                for (int i = 0; i < levels.m_backgrounds.Length; i++)
                {
                    MapArea area = SceneKit.Obj("Area" + (i + 1), map.m_mapPanel.transform).AddComponent<MapArea>();
                    area.m_areaNum = i;
                    area.m_lockSprite = SceneKit.Sprite("Lock" + (i + 1), area.transform, "area_lock").gameObject;
                    areas.Add(area);
                }
                for (int n = 0; n < numLevels; n++)
                {
                    // A level's area is the first whose last level lies beyond it, as its
                    // background is chosen.
                    int a = 0;
                    while (a < areas.Count - 1 && levels.m_backgrounds[a].lastLevel <= n)
                    {
                        a++;
                    }
                    if (areas[a].transform.childCount == 1)
                    {
                        // The lock stands on the area's first level.
                        areas[a].m_lockSprite.transform.localPosition = new Vector3(0f, n * kLevelSpacing, 0f);
                    }
                    Level(n, areas[a].transform, viewModel);
                }

                map.m_playerMarker = SceneKit.Sprite("PlayerMarker", map.m_mapPanel.transform, "player_marker").gameObject;
                // The gear button that a right click presses; the menu's settings drawer hangs on it.
                GameObject gear = SceneKit.Button("SettingsButton", go.transform, null, "OnSettingsButtonPressed");
                gear.transform.localPosition = new Vector3(540f, 300f, 0f);
                map.m_gearButton = gear.AddComponent<UIButtonTween>();
                map.m_gearButton.tweenTarget = SceneKit.Sprite("Gear", gear.transform, "gear").gameObject;
            });
            return map;
        }

        /// <summary>
        /// A level's node: tapping it selects the level; it shows its number, its stars and
        /// whether it is open, read off its own level context. Its path node lies halfway from
        /// the level before.
        /// </summary>
        private static void Level(int n, Transform area, ViewModel viewModel)
        {
            float x = n % 2 == 0 ? -150f : 150f;
            SceneKit.Build("Level" + (n + 1), area, go =>
            {
                go.transform.localPosition = new Vector3(x, n * kLevelSpacing, 0f);
                MapLevel level = go.AddComponent<MapLevel>();
                level.m_levelNum = n;
                level.m_viewModel = viewModel;
                SceneKit.Collider(go, 100f, 100f);
                UIButtonMessage button = go.AddComponent<UIButtonMessage>();
                button.functionName = "OnLevelSelect";
                go.AddComponent<UISprite>().spriteName = "level_node";
                SceneKit.Text("Number", go.transform, "LevelNum");
                SceneKit.Text("Stars", go.transform, "P_NumStars");
                SceneKit.Sprite("Open", go.transform, "level_open").gameObject.AddComponent<NguiVisibilityBinding>().Path = "IsUnlocked";
                if (n > 0)
                {
                    GameObject node = SceneKit.Obj("Path" + (n + 1), go.transform);
                    node.transform.localPosition = new Vector3(-x, -kLevelSpacing / 2f, 0f);
                    level.m_moveNodes = new[] { node };
                }
                else
                {
                    level.m_moveNodes = new GameObject[0];
                }
            });
        }

        /// <summary>
        /// The menu over the map: lives, the settings drawer (sound, music, help, credits,
        /// achievements, leaderboards, back to the title) that the gear slides out, and the
        /// achievements and leaderboards panels.
        /// </summary>
        private static void Menu(Transform root, ViewModel viewModel, MapControlUI map, GameObject drawer)
        {
            SceneKit.Build("Menu", root, go =>
            {
                MenuControlUI menu = go.AddComponent<MenuControlUI>();
                menu.m_viewModel = viewModel;
                menu.m_MainMapPanel = map.gameObject;
                menu.m_settingsGearIcon = map.m_gearButton.tweenTarget;
                map.m_gearButton.GetComponent<UIButtonMessage>().target = go;

                GameObject lives = SceneKit.Button("LivesButton", go.transform, go, "LivesButtonPressed");
                lives.transform.localPosition = new Vector3(-540f, 300f, 0f);
                SceneKit.Text("Lives", lives.transform, "PlayerInfo.Lives");

                TweenPosition slide = drawer.AddComponent<TweenPosition>();
                slide.from = new Vector3(800f, 0f, 0f);
                slide.to = new Vector3(540f, 0f, 0f);
                slide.duration = 0.5f;
                slide.enabled = false;
                drawer.transform.localPosition = slide.from;
                menu.m_settingsPanelTween = slide;
                menu.m_soundButton = Toggle("SoundButton", drawer.transform, go, "SoundButtonPressed", "SoundOff");
                menu.m_musicButton = Toggle("MusicButton", drawer.transform, go, "MusicButtonPressed", "MusicOff");
                SceneKit.Button("HelpButton", drawer.transform, go, "HelpButtonPressed");
                SceneKit.Button("CreditsButton", drawer.transform, go, "CreditsButtonPressed");
                SceneKit.Button("AchievementsButton", drawer.transform, go, "OnAchievementButtonPressed");
                SceneKit.Button("LeaderboardsButton", drawer.transform, go, "OnFriendsButtonPressed");
                // Back on the map goes back to the title.
                SceneKit.Button("ExitToTitleButton", drawer.transform, go, "ExitToTitleButtonPressed").AddComponent<JALVANEX_UIDeviceBackButton>();
                Stack(drawer.transform, 100f);

                menu.m_AchievementPanel = StackPanel("AchievementsPanel", go, "Achievements");
                menu.m_LeaderboardsPanel = StackPanel("LeaderboardsPanel", go, "Leaderboards");
            });
        }

        /// <summary>An on/off button of the settings: its checkbox is ticked while the setting is off.</summary>
        public static GameObject Toggle(string name, Transform parent, GameObject target, string method, string checkName)
        {
            GameObject button = SceneKit.Button(name, parent, target, method);
            UISprite tick = SceneKit.Sprite(checkName, button.transform, "tick");
            tick.gameObject.AddComponent<UICheckbox>().checkSprite = tick;
            return button;
        }

        /// <summary>A panel of the menu's panel stack, with a Back button that pops it.</summary>
        private static GameObject StackPanel(string name, GameObject menu, string title)
        {
            GameObject panel = SceneKit.Obj(name, menu.transform, false);
            panel.AddComponent<UIPanel>();
            SceneKit.Label("Title", panel.transform, title);
            BackButton(SceneKit.Button(name.Replace("Panel", "BackButton"), panel.transform, menu, "OnBackButtonPressed"));
            return panel;
        }

        /// <summary>
        /// The popup manager on its own root and camera, above the map and the HUD, with the
        /// panels it opens: level info, lives, the generic message, help, under construction and
        /// the snapped screen, behind them the dim and the input blocker.
        /// </summary>
        private static void Popups(GameObject popups)
        {
            Transform p = popups.transform;
            Camera(p).depth = 10f;
            PopupManager manager = popups.AddComponent<PopupManager>();
            manager.m_screenDimFront = SceneKit.Obj("ScreenDim", p, false);
            manager.m_inputBlocker = SceneKit.Obj("InputBlocker", p, false);
            SceneKit.Collider(manager.m_inputBlocker, 10000f, 10000f);

            GameObject info = manager.m_LevelInfoPopupPanel = Panel("LevelInfoPanel", p);
            SceneKit.Label("LevelLabel", info.transform, "Level");
            SceneKit.Text("LevelNumber", info.transform, "LevelsInfo.LevelCollection.SelectedItem.LevelNum");
            SceneKit.Text("LevelStars", info.transform, "LevelsInfo.LevelCollection.SelectedItem.P_NumStars");
            SceneKit.Text("LevelBestScore", info.transform, "LevelsInfo.LevelCollection.SelectedItem.P_Score");
            SceneKit.Button("LevelPlayButton", info.transform, popups, "PlayButtonPressed");
            BackButton(SceneKit.Button("LevelCloseButton", info.transform, popups, "DismissLevelInfoPanel"));

            GameObject lives = manager.m_LivesPopupPanel = Panel("LivesPanel", p);
            SceneKit.Text("LivesLeft", lives.transform, "PlayerInfo.Lives");
            SceneKit.Text("NextLifeIn", lives.transform, "PlayerInfo.NextLifeTime");
            SceneKit.Button("AskFriendsButton", lives.transform, popups, "AskFriendsPressed");
            BackButton(SceneKit.Button("LivesCloseButton", lives.transform, popups, "DismissLivesPanel"));

            GameObject message = manager.m_GenericMessagePanel = Panel("GenericMessagePanel", p);
            GenericMessagePanelUI messageUI = message.AddComponent<GenericMessagePanelUI>();
            messageUI.m_popupManager = manager;
            messageUI.m_titleLabel = SceneKit.Label("MessageTitle", message.transform, "");
            messageUI.m_descLabel = SceneKit.Label("MessageText", message.transform, "");
            messageUI.m_okButton = BackButton(SceneKit.Button("MessageOkButton", message.transform, message, "OkButtonPressed"));
            messageUI.m_yesButton = SceneKit.Button("MessageYesButton", message.transform, message, "YesButtonPressed");
            messageUI.m_noButton = BackButton(SceneKit.Button("MessageNoButton", message.transform, message, "NoButtonPressed"));

            GameObject help = manager.m_HelpPopupPanel = Panel("HelpPanel", p);
            HelpPanelUI helpUI = help.AddComponent<HelpPanelUI>();
            helpUI.m_helpPages = new GameObject[3];
            for (int i = 0; i < helpUI.m_helpPages.Length; i++)
            {
                helpUI.m_helpPages[i] = SceneKit.Label("HelpPage" + (i + 1), help.transform, "Help page " + (i + 1)).gameObject;
            }
            helpUI.m_nextButton = SceneKit.Button("HelpNextButton", help.transform, help, "NextButtonPressed");
            SceneKit.Button("HelpSupportButton", help.transform, help, "SupportButtonPressed");
            BackButton(SceneKit.Button("HelpCloseButton", help.transform, popups, "DismissHelpPanel"));

            GameObject building = manager.m_UnderConstructionPanel = Panel("UnderConstructionPanel", p);
            SceneKit.Label("UnderConstructionText", building.transform, "More castles are under construction!");
            BackButton(SceneKit.Button("UnderConstructionOkButton", building.transform, popups, "DismissUnderConstructionPanel"));

            manager.m_SnappedPanel = Panel("SnappedPanel", p);
            SceneKit.Label("SnappedText", manager.m_SnappedPanel.transform, "Make the window wider to play");

            BoostScenes.AddPopups(manager);
            StoreScenes.AddPopups(manager);
            SocialScenes.AddPopups(manager);
            AdScenes.AddPopups(manager);
            popups.SetActive(true);
        }

        /// <summary>A popup panel, hidden until the popup manager shows it.</summary>
        public static GameObject Panel(string name, Transform parent)
        {
            GameObject panel = SceneKit.Obj(name, parent, false);
            panel.AddComponent<UIPanel>();
            return panel;
        }

        /// <summary>The phone's Back key presses this button while it is the newest one shown.</summary>
        public static GameObject BackButton(GameObject button)
        {
            button.AddComponent<JALVANEX_UIDeviceBackButton>();
            return button;
        }

        /// <summary>Lays the children out in a column, from the top down.</summary>
        public static void Stack(Transform parent, float spacing)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                parent.GetChild(i).localPosition = new Vector3(0f, (parent.childCount / 2 - i) * spacing, 0f);
            }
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
