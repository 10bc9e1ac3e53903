using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>The store's objects: the store buttons on the screens that sell items, and the lives shown where the game shows them.</summary>
    public static class StoreScenes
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
    }
}
