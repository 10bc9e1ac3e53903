using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>The boosts' and tutorials' objects: the level popup's boost choice, the HUD's in-game boost buttons and grid cursor, the boost-out and boost-locked popups, the tutorial steps and tips of the levels that hold them.</summary>
    public static class BoostScenes
    {
        public static void AddToMap(Transform map, ViewModel viewModel)
        {
        }

        public static void AddPopups(PopupManager popups)
        {
        }

        public static void AddToHud(Transform hud, InGameViewModel viewModel)
        {
        }

        public static void AddToLevel(LevelRow row, Transform level)
        {
        }
    }
}
