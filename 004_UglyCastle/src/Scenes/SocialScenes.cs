using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>The online and social objects: the sign-in offer's join to the title, the map's friend portraits, gates and Messages, the level popup's friends' scores, the gate and quest panels.</summary>
    public static class SocialScenes
    {
        public static void AddToMap(Transform map, ViewModel viewModel)
        {
        }

        public static void AddPopups(PopupManager popups)
        {
        }

        public static void AddToTitle(TitleControlUI title)
        {
        }
    }
}
