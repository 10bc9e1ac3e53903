/*
 * Builds the in-game HUD's popup panels under the given transform and wires them to each other
 * through fields and button messages. The panels are built in a fixed order because later panels
 * take references to earlier ones. The order is pause, end of level, the unlock reveal that points
 * back at end of level, retry, failed (which holds retry), and exit confirmation (which holds
 * pause and failed). Every panel gets a full-screen blocker collider that starts disabled, and
 * every panel but pause also gets a child panel through Slider. Buttons call methods by name on
 * their panel's component, and some also call the HUD controller.
 */
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// The HUD's popups: pause (behind the HUD's pause button), end of level with its unlock
    /// reveal, failed, retry, exit confirmation and get-more, and the HUD's way back to the map.
    /// Each slides in from the right over a blocker that takes the taps behind it.
    /// </summary>
    public static class HudPanels
    {
        /// <summary>
        /// hudControl is created first so that every panel that needs it can take it. The four
        /// locals are filled inside the Build callbacks and read by the panels built after them.
        /// </summary>
        public static void Build(Transform hud, InGameViewModel viewModel)
        {
            InGameHUDController hudControl = SceneKit.Obj("InGameHUDController", hud).AddComponent<InGameHUDController>();
            HUDPauseControlUI pause = null;
            RetryControlUI retry = null;
            LevelFailedControlUI failed = null;
            EOGControlUI eog = null;

            SceneKit.Build("PauseControl", hud, go =>
            {
                pause = go.AddComponent<HUDPauseControlUI>();
                pause.m_hudControl = hudControl;
                // The pause panel skips Slider. Its blocker and its PausePanel group are set up
                // here, and the group goes into m_pausePanelUIGroup.
                pause.m_blockCollider = Blocker(go);
                GameObject panel = pause.m_pausePanelUIGroup = SceneKit.Obj("PausePanel", go.transform, false);
                MenuScene.BackButton(SceneKit.Button("ResumeButton", panel.transform, go, "ResumeButtonPressed"));
                SceneKit.Button("PauseExitButton", panel.transform, go, "ExitButtonPressed");
                SceneKit.Button("PauseHelpButton", panel.transform, go, "HelpButtonPressed");
                pause.m_soundButton = MenuScene.Toggle("PauseSoundButton", panel.transform, go, "SoundButtonPressed", "PauseSoundOff");
                pause.m_musicButton = MenuScene.Toggle("PauseMusicButton", panel.transform, go, "MusicButtonPressed", "PauseMusicOff");
                // Pause buttons stack 100 apart, while every other panel stacks its buttons 80
                // apart.
                MenuScene.Stack(panel.transform, 100f);
            });
            // The HUD's pause button, which Back presses too while a level plays.
            UIButtonMessage pauseMessage = viewModel.m_pauseButton.AddComponent<UIButtonMessage>();
            // This needs the PauseControl callback to have run before SceneKit.Build returned, or
            // pause is still null here. The message calls OpenPanel by name on the pause object,
            // so a component there must have that method.
            pauseMessage.target = pause.gameObject;
            pauseMessage.functionName = "OpenPanel";
            MenuScene.BackButton(viewModel.m_pauseButton);

            SceneKit.Build("EOG", hud, go =>
            {
                eog = go.AddComponent<EOGControlUI>();
                Transform panel = Slider(eog, "EOGPanel");
                SceneKit.Text("EOGScore", panel, "ScoreInfo.Score");
                // Three star sprites, Star1 to Star3, all use the star sprite.
                eog.m_stars = new GameObject[3];
                for (int i = 0; i < eog.m_stars.Length; i++)
                {
                    eog.m_stars[i] = SceneKit.Sprite("Star" + (i + 1), panel, "star").gameObject;
                }
                eog.m_starGainedFX = SceneKit.Prefab("FX/StarGained", () => new GameObject("StarGainedFX"));
                // Each closes the panel; the replay button shows only on a level well behind the
                // furthest one. The map button takes Back once they show.
                eog.m_buttons = new[]
                {
                    MenuScene.BackButton(Button("EOGMapButton", panel, go, "TransitionOut", hudControl.gameObject, "ExitToMap")),
                    Button("EOGNextButton", panel, go, "TransitionOut", hudControl.gameObject, "NextLevelButtonPressed"),
                    SceneKit.Button("EOGReplayButton", panel, go, "OnReplayLevelButtonPressed"),
                };
                MenuScene.Stack(panel, 80f);
            });

            SceneKit.Build("BlockUnlock", hud, go =>
            {
                BlockUnlockControlUI unlock = go.AddComponent<BlockUnlockControlUI>();
                // The unlock sound goes on the panel's own object, with BasicSound's play on
                // enable turned off.
                go.AddComponent<AudioSource>().clip = SceneKit.Clip("Unlock");
                go.AddComponent<BasicSound>().m_playOnEnable = false;
                Transform panel = Slider(unlock, "UnlockPanel");
                unlock.m_unlockedLabel = SceneKit.Text("UnlockedText", panel, "UnlockBlockInfo.Desc").gameObject;
                unlock.m_blockPiece = SceneKit.Text("UnlockedName", panel, "UnlockBlockInfo.Name").gameObject;
                SceneKit.Text("UnlockedDesc", unlock.m_blockPiece.transform, "UnlockBlockInfo.Desc2");
                // This button closes the unlock panel and then calls OnUnlockPanelOKPressed on the
                // end-of-level panel, which is why EOG must be built before this panel.
                unlock.m_nextButton = Button("UnlockNextButton", panel, go, "TransitionOut", eog.gameObject, "OnUnlockPanelOKPressed");
                MenuScene.Stack(panel, 80f);
            });

            SceneKit.Build("Retry", hud, go =>
            {
                retry = go.AddComponent<RetryControlUI>();
                // Retry must be built before LevelFailed, which stores this panel as its
                // m_retryControl.
                retry.m_hudControl = hudControl;
                Transform panel = Slider(retry, "RetryPanel");
                SceneKit.Label("RetryText", panel, "The castle fell!");
                SceneKit.Button("RetryButton", panel, go, "OnRetryPressed");
                // The map button here only runs TransitionOut on the retry panel; unlike the EOG
                // map button, it sends nothing to the HUD controller.
                SceneKit.Button("RetryMapButton", panel, go, "TransitionOut");
                MenuScene.Stack(panel, 80f);
            });

            SceneKit.Build("LevelFailed", hud, go =>
            {
                failed = go.AddComponent<LevelFailedControlUI>();
                failed.m_retryControl = retry;
                Transform panel = Slider(failed, "FailedPanel");
                SceneKit.Label("FailedText", panel, "Keep building?");
                failed.m_buttons = new[]
                {
                    SceneKit.Button("KeepPlayingButton", panel, go, "OnKeepPlayingPressed"),
                    SceneKit.Button("GiveUpButton", panel, go, "TransitionOut"),
                };
                MenuScene.Stack(panel, 80f);
            });

            SceneKit.Build("ExitConfirm", hud, go =>
            {
                ExitConfirmControlUI exit = go.AddComponent<ExitConfirmControlUI>();
                exit.m_hudControl = hudControl;
                // pause and failed are both set by now. The link with pause runs both ways,
                // because the pause panel takes this panel as its exit confirm panel.
                exit.m_pauseControl = pause;
                exit.m_failedControl = failed;
                pause.m_exitConfirmPanel = exit;
                Transform panel = Slider(exit, "ExitConfirmPanel");
                SceneKit.Label("ExitConfirmText", panel, "Leave this castle?");
                SceneKit.Button("QuitButton", panel, go, "QuitButtonPressed");
                // On this panel, Back presses the cancel button, which calls PlayButtonPressed.
                MenuScene.BackButton(SceneKit.Button("ExitCancelButton", panel, go, "PlayButtonPressed"));
                MenuScene.Stack(panel, 80f);
            });

            SceneKit.Build("GetMore", hud, go =>
            {
                GetMoreControlUI more = go.AddComponent<GetMoreControlUI>();
                Transform panel = Slider(more, "GetMorePanel");
                SceneKit.Label("GetMoreText", panel, "Get more to keep building?");
                SceneKit.Button("GetMoreCloseButton", panel, go, "TransitionOut");
                MenuScene.Stack(panel, 80f);
            });

            // These are added after all the panels, and each is given the HUD and the view model.
            BoostScenes.AddToHud(hud, viewModel);
            StoreScenes.AddToHud(hud, viewModel);
            AdScenes.AddToHud(hud, viewModel);
        }

        /// <summary>A collider over the whole screen, behind its panel's buttons, off until the panel shows.</summary>
        private static Collider Blocker(GameObject go)
        {
            // The 10000 by 10000 box is far larger than the play area. SceneKit.Collider adds it,
            // and GetComponent then reads it back to set its depth and switch it off.
            SceneKit.Collider(go, 10000f, 10000f);
            BoxCollider blocker = go.GetComponent<BoxCollider>();
            blocker.center = new Vector3(0f, 0f, 10f);
            blocker.enabled = false;
            return blocker;
        }

        /// <summary>A sliding panel's blocker and the child panel it shows.</summary>
        private static Transform Slider(PopupPanelTemplateUI panel, string name)
        {
            // Slider fills the two template fields, m_blockCollider and m_childPanel, and returns
            // the child's transform so that callers place their widgets inside the child panel.
            panel.m_blockCollider = Blocker(panel.gameObject);
            panel.m_childPanel = SceneKit.Obj(name, panel.transform, false).AddComponent<UIPanel>();
            return panel.m_childPanel.transform;
        }

        /// <summary>A button that sends two messages: the first to its own panel, the second on.</summary>
        private static GameObject Button(string name, Transform parent, GameObject target, string method, GameObject target2, string method2)
        {
            // SceneKit.Button sets up the first message. The second UIButtonMessage is added to
            // the same button, so one press sends both messages.
            GameObject button = SceneKit.Button(name, parent, target, method);
            UIButtonMessage second = button.AddComponent<UIButtonMessage>();
            second.target = target2;
            second.functionName = method2;
            return button;
        }
    }
}
