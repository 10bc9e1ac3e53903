using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>The HUD's in-level panels: the goal intro, the score meter.</summary>
    public static class HudLevelPanels
    {
        public static void Build(Transform hud, InGameViewModel viewModel)
        {
        }
    }
}
