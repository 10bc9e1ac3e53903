using System.Collections.Generic;
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// The HUD's in-level panels: the score (where score tags fly to), the fail counter, the
    /// score meter with its star markers, the goal posts shown during play, and the goal intro
    /// panel that pauses play, shows the goals one by one, counts down and can be tapped through.
    /// </summary>
    public static class HudLevelPanels
    {
        public static void Build(Transform hud, InGameViewModel viewModel)
        {
            // Out of the board's way, at the top right.
            viewModel.m_pauseButton.transform.localPosition = new Vector3(540f, 300f, 0f);

            UILabel score = SceneKit.Text("Score", hud, "ScoreInfo.DisplayScore");
            score.transform.localPosition = new Vector3(-500f, 320f, 0f);
            score.gameObject.tag = "ScoreLocation";
            GameObject fail = SceneKit.Obj("FailCounter", hud);
            fail.transform.localPosition = new Vector3(-500f, 280f, 0f);
            FailCounters(fail.transform);

            SceneKit.Build("ScoreMeter", hud, go =>
            {
                go.transform.localPosition = new Vector3(-560f, 0f, 0f);
                ScoreMeterStarsUI meter = go.AddComponent<ScoreMeterStarsUI>();
                meter.m_meterTop = Point("MeterTop", go.transform, 150f);
                meter.m_meterBottom = Point("MeterBottom", go.transform, -150f);
                meter.m_starMarkers = new[] { Point("Star1Marker", go.transform, 0f), Point("Star2Marker", go.transform, 0f) };
                SceneKit.Text("Meter", go.transform, "ScoreInfo.DisplayScore");
            });

            SceneKit.Build("GoalPosts", hud, go =>
            {
                go.transform.localPosition = new Vector3(0f, 330f, 0f);
                go.AddComponent<UITable>();
                go.AddComponent<SetGoalPostCenter>().m_objRef = Point("GoalPostsCenter", hud, 0f).transform;
                GameObject row = SceneKit.Obj("Posts", go.transform);
                UIGrid grid = row.AddComponent<UIGrid>();
                grid.cellWidth = 180f;
                grid.cellHeight = 30f;
                row.AddComponent<JALVANEX_UICenterChildren>();
            });

            SceneKit.Build("GoalPanel", hud, go =>
            {
                // Behind the HUD's input blocker, which takes the taps while the panel slides.
                go.transform.localPosition = new Vector3(0f, 0f, 10f);
                InitialGoalPanelController intro = go.AddComponent<InitialGoalPanelController>();
                go.AddComponent<AudioSource>();
                go.AddComponent<BasicSound>().m_playOnEnable = false;
                SceneKit.Collider(go, 1200f, 720f);
                intro.m_blockCollider = go.GetComponent<BoxCollider>();
                intro.m_blockCollider.enabled = false;
                UIButtonMessage tap = go.AddComponent<UIButtonMessage>();
                tap.target = go;
                tap.functionName = "OnClickThroughPressed";
                GameObject content = SceneKit.Obj("GoalPanelContent", go.transform);
                intro.m_childPanel = content.AddComponent<UIPanel>();
                UIGrid goals = SceneKit.Obj("Goals", content.transform).AddComponent<UIGrid>();
                goals.arrangement = UIGrid.Arrangement.Vertical;
                goals.cellHeight = 60f;
                goals.transform.localPosition = new Vector3(-150f, 150f, 0f);
                intro.m_goals = goals.transform;
                intro.m_countdown = SceneKit.Label("Countdown", content.transform, string.Empty);
                intro.m_countdown.transform.localPosition = new Vector3(0f, -200f, 0f);
                intro.m_countdown.enabled = false;
                intro.m_countdownSFX = new[] { SceneKit.Clip("Go"), SceneKit.Clip("Count1"), SceneKit.Clip("Count2"), SceneKit.Clip("Count3") };
                intro.m_failPrefab = SceneKit.Prefab("Hud/FailGoal", () =>
                {
                    GameObject row = new GameObject("FailGoal");
                    FailCounters(row.transform);
                    return row;
                });
            });
        }

        /// <summary>
        /// The counter left of the level's fail condition. A level starts with every counter at 0
        /// and its fail condition sets its own, so only that one's label shows.
        /// </summary>
        private static void FailCounters(Transform parent)
        {
            string[,] counters = { { "TimeLeft", "Timer" }, { "PiecesLeft", "PieceCount" }, { "BreaksLeft", "BrokenBlockCount" } };
            for (int i = 0; i < counters.GetLength(0); i++)
            {
                UILabel label = SceneKit.Text(counters[i, 0], parent, counters[i, 1]);
                label.gameObject.AddComponent<NguiVisibilityBinding>().Path = counters[i, 1];
            }
        }

        private static GameObject Point(string name, Transform parent, float y)
        {
            GameObject go = SceneKit.Obj(name, parent);
            go.transform.localPosition = new Vector3(0f, y, 0f);
            return go;
        }

        /// <summary>
        /// A level's goals on the HUD: a row each in the intro panel (hidden until the intro shows
        /// it) and a post each over the board, both bound to the goal's context; then the score goal
        /// the block manager makes for every level without one of its own, shown from the score and
        /// the level's first star. The last level's rows go.
        /// </summary>
        public static void ShowGoals(List<Goal> goals)
        {
            if (!InGameViewModel.Exists())
            {
                return;
            }
            Transform hud = InGameViewModel.Instance.View.transform;
            Transform intro = hud.Find("GoalPanel/GoalPanelContent/Goals");
            Transform posts = hud.Find("GoalPosts/Posts");
            foreach (Transform parent in new[] { intro, posts })
            {
                foreach (Transform old in parent.GetComponent<UIGrid>().GetGridObjects())
                {
                    Object.DestroyImmediate(old.gameObject);
                }
            }
            foreach (Goal goal in goals)
            {
                GoalRow("Name", intro, goal.m_context, "CurrentVal", "TargetVal").SetActive(false);
                GoalRow("Name", posts, goal.m_context, "CurrentVal", "TargetVal");
            }
            GoalRow("Score", intro, null, "ScoreInfo.Score", "LevelsInfo.LevelCollection.SelectedItem.Star1").SetActive(false);
            GoalRow("Score", posts, null, "ScoreInfo.Score", "LevelsInfo.LevelCollection.SelectedItem.Star1");
            posts.GetComponent<UIGrid>().Reposition();
            intro.GetComponent<UIGrid>().Reposition();
            hud.Find("GoalPosts").GetComponent<UITable>().Reposition();
        }

        private static GameObject GoalRow(string name, Transform parent, EZData.Context context, string current, string target)
        {
            GameObject row = SceneKit.Obj("Goal", parent);
            if (context != null)
            {
                row.AddComponent<NguiRootContext>().SetContext(context);
                SceneKit.Text("Name", row.transform, name);
            }
            else
            {
                SceneKit.Label("Name", row.transform, name);
            }
            SceneKit.Text("Current", row.transform, current).transform.localPosition = new Vector3(100f, 0f, 0f);
            SceneKit.Text("Target", row.transform, target).transform.localPosition = new Vector3(140f, 0f, 0f);
            return row;
        }
    }
}
