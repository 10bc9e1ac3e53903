using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>The ad units' objects: the banner requesters on the panels that show a banner.</summary>
    public static class AdScenes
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
