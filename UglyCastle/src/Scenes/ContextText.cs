using System;
using System.Collections.Generic;
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// A section of `screen`: the values that the shown UI roots bind, read off their root
    /// contexts (the title's sign-in state; the map's selected level with its stars and best
    /// score, and the lives; the HUD's level, score and pause), and whether sound and music are on.
    /// </summary>
    public static class ContextText
    {
        public static void Register()
        {
            if (!ScreenText.Sections.Contains(Print))
            {
                ScreenText.Sections.Add(Print);
            }
        }

        public static void Print()
        {
            List<EZData.Context> shown = new List<EZData.Context>();
            foreach (NguiRootContext root in UnityEngine.Object.FindObjectsOfType<NguiRootContext>())
            {
                EZData.Context context = root.Context;
                // The popups' root stays up over every screen; it shows only while a popup does.
                bool showing = root.GetComponent<PopupManager>() == null || root.GetComponentsInChildren<UIPanel>().Length > 0;
                if (root.transform.parent == null && root.gameObject.activeInHierarchy && showing && context != null && !shown.Contains(context))
                {
                    shown.Add(context);
                }
            }
            if (shown.Count == 0)
            {
                return;
            }
            Console.WriteLine("Bound values:");
            foreach (EZData.Context context in shown)
            {
                string line = Describe(context);
                if (line != null)
                {
                    Console.WriteLine("  " + line);
                }
            }
            Console.WriteLine("  sound " + OnOff(JALVANEXOptionsHandler.IsSFXOn) + ", music " + OnOff(JALVANEXOptionsHandler.IsMusicOn) + Playing()
                + (JALVANEX.Global.Time.IsPaused() ? "; game time paused" : ""));
        }

        /// <summary>What the music player plays, and how loud, on each of its channels.</summary>
        private static string Playing()
        {
            if (!MusicPlayer.Exists())
            {
                return "";
            }
            string playing = "";
            foreach (AudioSource channel in new[] { MusicPlayer.Instance.ch1, MusicPlayer.Instance.ch2 })
            {
                if (channel.isPlaying)
                {
                    playing += (playing.Length == 0 ? " (playing " : ", ") + channel.clip.name + " at volume " + channel.volume.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            return playing.Length == 0 ? "" : playing + ")";
        }

        private static string Describe(EZData.Context context)
        {
            if (context is TitleViewContext)
            {
                JALVANEX_SocialContext social = ((TitleViewContext)context).Social;
                return social == null ? null : "title: online " + YesNo(social.IsOnline) + ", Facebook signed in " + YesNo(social.IsFBSignedIn)
                    + ", Xbox Live signed in " + YesNo(social.IsXBLSignedIn);
            }
            if (context is Ui)
            {
                Ui ui = (Ui)context;
                int open = Mathf.Min(ui.LevelsInfo.P_MaxUnlockedLevel + 1, ui.LevelsInfo.NumLevels);
                return "menu: " + Selected(ui.LevelsInfo) + ", levels open " + open + " of " + ui.LevelsInfo.NumLevels
                    + ", lives " + ScreenText.Format(ui.PlayerInfo.Lives) + Marker() + Shown();
            }
            if (context is InGameContext)
            {
                InGameContext game = (InGameContext)context;
                return "level: " + Selected(game.LevelsInfo) + ", score " + ScreenText.Format(game.ScoreInfo.Score)
                    + ", lives " + ScreenText.Format(game.PlayerInfo.Lives) + ", paused " + YesNo(game.IsGamePaused);
            }
            return null;
        }

        /// <summary>What slides on the map's screen: the settings drawer, the help's pages.</summary>
        private static string Shown()
        {
            string shown = "";
            if (MenuControlUI.Exists() && MenuControlUI.Instance.gameObject.activeInHierarchy)
            {
                shown += ", settings " + (MenuControlUI.Instance.m_settingsPanelTween.tweenFactor >= 0.5f ? "open" : "closed");
            }
            HelpPanelUI help = UnityEngine.Object.FindObjectOfType<HelpPanelUI>();
            if (help != null)
            {
                // The page shown is the one in the middle; the others wait to the side.
                int page = Array.FindIndex(help.m_helpPages, p => Mathf.Abs(p.transform.localPosition.x) < 1f);
                shown += page < 0 ? ", help pages turning" : ", help page " + (page + 1) + " of " + help.m_helpPages.Length;
            }
            return shown;
        }

        /// <summary>The level node nearest the player's marker on the map.</summary>
        private static string Marker()
        {
            if (!MapControlUI.Exists() || !MapControlUI.Instance.gameObject.activeInHierarchy)
            {
                return "";
            }
            Vector3 marker = MapControlUI.Instance.m_playerMarker.transform.position;
            MapLevel nearest = null;
            foreach (MapLevel level in MapControlUI.Instance.GetComponentsInChildren<MapLevel>())
            {
                if (nearest == null || (level.transform.position - marker).sqrMagnitude < (nearest.transform.position - marker).sqrMagnitude)
                {
                    nearest = level;
                }
            }
            return nearest == null ? "" : ", marker by " + nearest.name;
        }

        /// <summary>The selected level as the popup shows it: its number, its stars and best score.</summary>
        private static string Selected(LevelsManagerContext levels)
        {
            LevelContext level = levels.LevelCollection.SelectedItem;
            if (level == null)
            {
                return "no level selected";
            }
            return "level " + ScreenText.Format(level.LevelNumProperty.GetValue()) + " selected (stars " + ScreenText.Format(level.P_NumStars)
                + ", best score " + ScreenText.Format(level.P_Score) + ")";
        }

        private static string YesNo(bool value)
        {
            return value ? "yes" : "no";
        }

        private static string OnOff(bool value)
        {
            return value ? "on" : "off";
        }
    }
}
