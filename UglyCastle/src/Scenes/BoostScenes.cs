using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>The boosts' and tutorials' objects: the level popup's boost choice, the HUD's in-game boost buttons and grid cursor, the boost-out and boost-locked popups, the tutorial steps and tips of the levels that hold them.</summary>
    public static class BoostScenes
    {
        /// <summary>The in-game boosts, in the order of their buttons down the HUD's right side.</summary>
        private static readonly BoostContext.eBoostType[] InGameBoosts =
        {
            BoostContext.eBoostType.REINFORCE, BoostContext.eBoostType.SCAFFOLDING, BoostContext.eBoostType.SHIELD, BoostContext.eBoostType.SLOW_MO,
        };

        public static void AddToMap()
        {
            if (!ScreenText.Sections.Contains(Print))
            {
                ScreenText.Sections.Add(Print);
            }
        }

        /// <summary>
        /// The level popup's boost choice: a button for each boost of the selected level (bound to
        /// that level's boosts, in their order), with its charges, whether it is open and whether it
        /// is chosen. The boost-out and boost-locked prompts, about the selected boost.
        /// </summary>
        public static void AddPopups(PopupManager popups)
        {
            Transform info = popups.m_LevelInfoPopupPanel.transform;
            GameObject choice = SceneKit.Obj("BoostChoice", info);
            choice.transform.localPosition = new Vector3(-150f, -150f, 0f);
            // The first level's boosts; none when no levels were loaded.
            LevelContext first = SingletonResource<LevelsManager>.Instance.GetContext().LevelCollection.GetItem(0);
            EZData.Collection<BoostContext> boosts = first == null ? new EZData.Collection<BoostContext>(false) : first.BoostCollection;
            for (int i = 0; i < boosts.Count; i++)
            {
                string path = "LevelsInfo.LevelCollection.SelectedItem.BoostCollection." + i;
                GameObject button = BoostButton(Key(boosts.GetItem(i)) + "BoostButton", choice.transform, path + ".");
                button.transform.localPosition = new Vector3(100f * i, 0f, 0f);
            }

            GameObject boostOut = popups.m_GetMorePopupPanel = MenuScene.Panel("BoostOutPanel", popups.transform);
            SceneKit.Text("BoostOutName", boostOut.transform, "SelectedBoost.Name");
            SceneKit.Label("BoostOutText", boostOut.transform, "Out of charges! Get more in the store.");
            MenuScene.BackButton(SceneKit.Button("BoostOutCloseButton", boostOut.transform, popups.gameObject, "DismissGetMorePanel"));
            MenuScene.Stack(boostOut.transform, 80f);

            GameObject locked = popups.m_BoostLockedPopupPanel = MenuScene.Panel("BoostLockedPanel", popups.transform);
            SceneKit.Text("BoostLockedName", locked.transform, "SelectedBoost.Name");
            SceneKit.Label("BoostLockedText", locked.transform, "Still locked: play on to unlock it.");
            MenuScene.BackButton(SceneKit.Button("BoostLockedOkButton", locked.transform, popups.gameObject, "DismissBoostLockedPanel"));
            MenuScene.Stack(locked.transform, 80f);
        }

        /// <summary>
        /// The in-game boost buttons down the right side, each bound to its boost of the registry
        /// (the grid boosts' collider and cursor come with the boost), and the tips panel that the
        /// tutorials show their tips in, a short and a long one.
        /// </summary>
        public static void AddToHud(Transform hud, InGameViewModel viewModel)
        {
            for (int i = 0; i < InGameBoosts.Length; i++)
            {
                Boost boost = SingletonResource<BoostRegistry>.Instance.GetBoost(InGameBoosts[i]);
                GameObject button = BoostButton(Key(boost) + "Button", hud, string.Empty);
                button.transform.localPosition = new Vector3(520f, 150f - 100f * i, 0f);
                boost.ApplyContext(button.AddComponent<NguiRootContext>());
            }

            SceneKit.Build("Tips", hud, go =>
            {
                go.transform.localPosition = new Vector3(0f, 230f, 0f);
                TipsPanelController tips = go.AddComponent<TipsPanelController>();
                tips.m_tipDuration = 3f;
                tips.m_onScreen = go.transform;
                tips.m_offScreen = SceneKit.Obj("TipsOffScreen", go.transform).transform;
                tips.m_offScreen.localPosition = new Vector3(0f, 300f, 0f);
                tips.m_childPanel = SceneKit.Obj("TipPanel", go.transform);
                tips.m_childPanel.AddComponent<UIPanel>();
                tips.m_title = SceneKit.Label("TipTitle", tips.m_childPanel.transform, string.Empty);
                tips.m_text = SceneKit.Label("TipText", tips.m_childPanel.transform, string.Empty);
                tips.m_text.transform.localPosition = new Vector3(0f, -30f, 0f);
                tips.m_childPanelLong = SceneKit.Obj("TipPanelLong", go.transform);
                tips.m_childPanelLong.AddComponent<UIPanel>();
                tips.m_textLong = SceneKit.Label("TipTextLong", tips.m_childPanelLong.transform, string.Empty);
            });
        }

        /// <summary>A boost's button: a tap chooses it; it shows its charges, an open sign once unlocked and an on sign while chosen or in use.</summary>
        private static GameObject BoostButton(string name, Transform parent, string path)
        {
            GameObject button = SceneKit.Command(name, parent, path + "Choose");
            SceneKit.Text("Charges", button.transform, path + "P_Charges");
            SceneKit.Sprite("Open", button.transform, "boost_open").gameObject.AddComponent<NguiVisibilityBinding>().Path = path + "P_IsUnlocked";
            SceneKit.Sprite("On", button.transform, "boost_on").gameObject.AddComponent<NguiVisibilityBinding>().Path = path + "P_IsActivated";
            return button;
        }

        /// <summary>A boost's short name, from its store item's key (boostSlowMo: SlowMo).</summary>
        private static string Key(BoostContext boost)
        {
            return boost.StoreItem.Key.Substring("boost".Length);
        }

        private static string Key(Boost boost)
        {
            return boost.m_storeItem.Key.Substring("boost".Length);
        }

        /// <summary>The level's tutorial chains, if its row has them.</summary>
        public static void AddToLevel(LevelRow row, Transform level)
        {
            if (row.Tutorials != null)
            {
                row.Tutorials(level);
            }
        }

        /// <summary>
        /// The first level, an apprentice level: a welcome panel the first time ever (its button
        /// starts the level afresh), and the basics, one step after another: a bar comes, a piece is
        /// taken, held on the throne until it sticks (a hint shows how once a piece let go there
        /// has lain there a while), a tap with play paused, then a piece turned while moving waits.
        /// </summary>
        public static void FirstSteps(Transform level)
        {
            Chain welcome = new Chain(level, "WelcomeTutorial");
            welcome.Step<FirstTimeTutorial>("Welcome", string.Empty, string.Empty, step =>
            {
                step.m_panel = SceneKit.Obj("WelcomePanel", step.transform, false);
                step.m_panel.transform.localPosition = new Vector3(0f, 200f, -20f);
                step.m_panel.AddComponent<UIPanel>();
                SceneKit.Label("WelcomeText", step.m_panel.transform, "Welcome, builder! Build the king a castle on his throne.");
                SceneKit.Button("WelcomeOkButton", step.m_panel.transform, step.gameObject, "ButtonPressed").transform.localPosition = new Vector3(0f, -50f, 0f);
            });

            Chain basics = new Chain(level, "BasicsTutorial");
            basics.Step<OnPieceSpawnedTutorial>("Spawned", "Pieces", "A bar is coming down.", step =>
            {
                step.m_type = LevelPrefabs.Piece("bar");
                step.m_autoCloseTip = true;
            });
            basics.Step<OnPieceGrabbedTutorial>("Grabbed", "Take it", "Touch the falling piece to take it.");
            basics.Step<OnPieceHeldTutorial>("Held", "Hold it", "Drag it beside the throne, onto the mark, and hold it still there until it sticks.", step =>
            {
                step.m_objPos = Target(step.transform, 9, 3, 0);
                step.m_rotationAllowance = OnPieceReleasedTutorial.RotationAllowance.ALLOW_ANY;
                SceneKit.Build("Hint", step.transform, hint =>
                {
                    hint.AddComponent<ActivateChildrenTimer>().m_waitTime = 2f;
                    SceneKit.Sprite("HoldHint", hint.transform, "hint_hold_still").transform.localPosition = step.m_objPos.transform.localPosition;
                });
            });
            basics.Step<OnClickTutorial>("Click", "Well done", "It sticks! Tap to go on.", step => step.m_pause = true);
            basics.Step<OnPieceRotatedTutorial>("Rotated", "Turn it", "Tap a piece to turn it; it cannot be moved until it is turned.", step =>
            {
                step.m_objPos = Target(step.transform, 7, 10, 1);
                step.m_objPos.SetActive(false);
                step.m_preventMove = true;
            });
        }

        /// <summary>The river level's hints: a plank held across the river until it sticks, then the river spanned.</summary>
        public static void RiverHints(Transform level)
        {
            Chain river = new Chain(level, "RiverTutorial");
            river.Step<OnPieceReleasedTutorial>("Released", "The river", "Hold a plank across the river at the mark until it sticks.", step =>
            {
                step.m_objPos = Target(step.transform, 7, 2, 0);
                step.m_rotationAllowance = OnPieceReleasedTutorial.RotationAllowance.ALLOW_180;
            });
            river.Step<OnRiverFordedTutorial>("Forded", "Across", "Join the castle to the far bank.");
        }

        /// <summary>The gate level, an apprentice level: a gate comes and is set in the castle, then a window set on it makes the match.</summary>
        public static void GateHints(Transform level)
        {
            Chain gate = new Chain(level, "GateTutorial");
            gate.Step<OnPieceSpawnedTutorial>("GateSpawned", "A gate", "A gate is coming.", step => step.m_type = LevelPrefabs.Piece("gate"));
            gate.Step<OnPieceAddedTutorial>("GateAdded", "A gate", "Set it in the castle.", step => step.numComplete = 1);
            gate.Step<OnMatchMadeTutorial>("MatchMade", "Gate and window", "Put a window right on top of the gate.", step => step.m_construct = level.GetComponentInChildren<GoalMatchConstruct>());
        }

        /// <summary>
        /// The boost academy, an apprentice level: a tap once the goals have gone starts it; each
        /// in-game boost is handed a charge and tried: reinforce and shield on a square of the
        /// throne, scaffolding under the stone arm, then a paused wait to look at it; slow motion,
        /// with a wait while it runs, and a paused tap to play on.
        /// </summary>
        public static void BoostAcademy(Transform level)
        {
            Chain academy = new Chain(level, "BoostTutorial");
            academy.Step<OnClickGoalPanelTutorial>("Start", "The academy", "Tap to start the lesson.");
            academy.Step<ClickBoostTutorial>("ClickReinforce", "Reinforce", "Tap the reinforce button.", step => step.m_boostType = BoostContext.eBoostType.REINFORCE);
            GridStep<InGameGridBoostTutorial>(academy, "GridReinforce", "Tap the marked square of the throne.", BoostContext.eBoostType.REINFORCE, 7, 3);
            academy.Step<ClickBoostTutorial>("ClickShield", "Shield", "Tap the shield button.", step => step.m_boostType = BoostContext.eBoostType.SHIELD);
            GridStep<InGameGridBoostTutorial>(academy, "GridShield", "Tap the marked square to shield it.", BoostContext.eBoostType.SHIELD, 8, 3);
            academy.Step<ClickBoostTutorial>("ClickScaffolding", "Scaffolding", "Tap the scaffolding button.", step => step.m_boostType = BoostContext.eBoostType.SCAFFOLDING);
            GridStep<ScaffoldBoostTutorial>(academy, "GridScaffolding", "Tap a marked square under the stone arm.", BoostContext.eBoostType.SCAFFOLDING, 13, 3);
            academy.Step<WaitTutorial>("WaitLook", "Scaffolding", "The scaffolding holds up the arm.", step =>
            {
                step.time = 2f;
                step.m_pause = true;
            });
            academy.Step<ClickBoostTutorial>("ClickSlowMo", "Slow motion", "Tap the slow motion button.", step => step.m_boostType = BoostContext.eBoostType.SLOW_MO);
            academy.Step<WaitTutorial>("WaitSlowMo", "Slow motion", "Time runs slowly for a while.", step => step.time = 1f);
            academy.Step<OnClickTutorial>("PlayOn", "Boosts", "Now reach the crowns. Tap to play on.", step => step.m_pause = true);
        }

        /// <summary>A grid boost's step: it stands on its cell, and only a tap there places the boost.</summary>
        private static void GridStep<T>(Chain chain, string name, string text, BoostContext.eBoostType boost, int x, int y) where T : InGameGridBoostTutorial
        {
            chain.Step<T>(name, "Place it", text, step =>
            {
                step.transform.localPosition = BlockManager.Instance.GetLocalGridPos(x, y);
                step.m_boostType = boost;
                step.m_squareOverlay = LevelPrefabs.Marker("TutorialSquare");
            });
        }

        /// <summary>Where a step wants a piece: a marker at a cell, turned a number of quarter turns.</summary>
        private static GameObject Target(Transform step, int x, int y, int turns)
        {
            GameObject target = SceneKit.Sprite("Target", step, "hint_target").gameObject;
            target.transform.localPosition = BlockManager.Instance.GetLocalGridPos(x, y);
            target.transform.localRotation = Quaternion.Euler(0f, 0f, 90f * turns);
            return target;
        }

        /// <summary>
        /// A tutorial chain: its steps, each an object of its own under the chain's object, the
        /// first enabled, the others waiting until the one before hands on to them.
        /// </summary>
        private sealed class Chain
        {
            private readonly Transform m_parent;
            private TutorialBasic m_last;

            public Chain(Transform level, string name)
            {
                m_parent = SceneKit.Obj(name, level).transform;
            }

            public T Step<T>(string name, string title, string text, Action<T> fill = null) where T : TutorialBasic
            {
                T step = null;
                bool first = m_last == null;
                SceneKit.Build(name, m_parent, go =>
                {
                    step = go.AddComponent<T>();
                    step.m_title = new LocalizedString(title);
                    step.m_label = new LocalizedString(text);
                    step.enabled = first;
                    if (fill != null)
                    {
                        fill(step);
                    }
                });
                if (m_last != null)
                {
                    m_last.m_nextTutorial = step;
                }
                m_last = step;
                return step;
            }
        }

        /// <summary>The cell a grid boost's cursor stands on, as its HUD button's context holds it.</summary>
        private static string Cursor(InGameGridBoost boost)
        {
            GameObject button = GameObject.Find(Key(boost) + "Button");
            BoostContext context = button == null ? null : button.GetComponent<NguiRootContext>().Context as BoostContext;
            bool on = context != null && context.GridX >= 0 && context.GridX < BlockManager.Instance.m_gridSizeX && context.GridY >= 0;
            return on ? "(" + context.GridX + ", " + context.GridY + ")" : "- (no finger on the board)";
        }

        /// <summary>
        /// A section of `screen`: each boost's charges and state (locked, chosen, aiming, running)
        /// and the selected one; in a level, the blocks a boost marks, the grid cursor's cell, slow
        /// motion, and the tutorial steps that wait with what they block.
        /// </summary>
        public static void Print()
        {
            if (!BoostRegistry.Exists() || !ViewModel.Exists())
            {
                return;
            }
            List<string> boosts = new List<string>();
            foreach (Boost prefab in BoostRegistry.Instance.m_boosts)
            {
                Boost boost = BoostRegistry.Instance.GetBoost(prefab);
                string state = !boost.IsUnlocked ? ", locked" : "";
                if (boost.IsActivated)
                {
                    state += boost is BlockBoost ? ", chosen" : boost is SlowMo ? ", running" : ", aiming";
                }
                boosts.Add(Key(boost) + " " + boost.Charges + state);
            }
            BoostContext selected = ViewModel.Instance.Context.SelectedBoost;
            Console.WriteLine("Boosts (charges): " + string.Join("; ", boosts) + (selected != null ? "; selected " + selected.Name : ""));
            if (!BlockManager.Exists())
            {
                return;
            }
            BlockManager bm = BlockManager.Instance;
            List<string> marked = new List<string>();
            for (int y = 0; y < bm.GridSizeY; y++)
            {
                for (int x = 0; x < bm.m_gridSizeX; x++)
                {
                    Block b = bm.GetBlockAt(x, y);
                    if (b != null && (b.BoostType != BoostContext.eBoostType.INVALID || b is ScaffoldBlock))
                    {
                        marked.Add("(" + x + ", " + y + ") " + (b is ScaffoldBlock ? "scaffold" : b.BoostType.ToString().ToLowerInvariant()));
                    }
                }
            }
            InGameGridBoost aiming = InGameBoosts.Select(t => BoostRegistry.Instance.GetBoost(t) as InGameGridBoost).FirstOrDefault(b => b != null && b.IsActivated);
            Console.WriteLine("  marked blocks: " + (marked.Count == 0 ? "none" : string.Join(", ", marked))
                + (aiming != null ? "; " + Key(aiming) + " aiming, cursor on cell " + Cursor(aiming) : "")
                + (Time.timeScale > 0f && Time.timeScale < 1f ? "; slow motion, time x" + ScreenText.Format(Math.Round(Time.timeScale, 2)) : ""));
            TutorialBasic[] steps = UnityEngine.Object.FindObjectsOfType<TutorialBasic>().Where(t => t.enabled).ToArray();
            if (steps.Length > 0)
            {
                Console.WriteLine("  tutorial: " + string.Join(", ", steps.Select(t => t.name + " (" + t.GetType().Name + ")"))
                    + (bm.CanMovePieces ? "" : "; moving blocked") + (bm.CanRotatePieces ? "" : "; turning blocked"));
            }
        }
    }
}
