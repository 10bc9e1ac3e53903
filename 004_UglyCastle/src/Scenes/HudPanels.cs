using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>The HUD's popups: pause, end of level, failed, retry, exit confirmation.</summary>
    public static class HudPanels
    {
        public static void Build(Transform hud, InGameViewModel viewModel)
        {
        }
    }
}
