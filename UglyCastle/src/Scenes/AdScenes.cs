using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// The ad units' objects: the banner requesters on the panels that show a banner (the menu's
    /// popups, the pause panel, the end of level), and the interstitial video's requester on the
    /// end of level. A requester asks for its location's ad while its panel shows.
    /// </summary>
    public static class AdScenes
    {
        public static void AddPopups(PopupManager popups)
        {
            // The popups of the menu, over the map or a finished level; the in-level prompts
            // (boost locked, get more) show none.
            GameObject[] panels =
            {
                popups.m_LevelInfoPopupPanel, popups.m_LivesPopupPanel, popups.m_HelpPopupPanel,
                popups.m_GenericMessagePanel, popups.m_UnderConstructionPanel, popups.m_MessagesPanel,
                popups.m_FriendsPanel, popups.m_GatePanel, popups.m_QuestsPanel,
            };
            foreach (GameObject panel in panels)
            {
                if (panel != null)
                {
                    Requester(panel, UC_AdsCfg.eAdLocations.MenuPopups);
                }
            }
        }

        public static void AddToHud(Transform hud, InGameViewModel viewModel)
        {
            Requester(hud.Find("PauseControl/PausePanel").gameObject, UC_AdsCfg.eAdLocations.Pause);
            GameObject eog = hud.Find("EOG/EOGPanel").gameObject;
            Requester(eog, UC_AdsCfg.eAdLocations.EOG);
            Requester(eog, UC_AdsCfg.eAdLocations.InterstitialVid);
        }

        private static void Requester(GameObject panel, UC_AdsCfg.eAdLocations location)
        {
            panel.AddComponent<JALVANEXAdRequester>().m_adLocation = location.ToString();
        }
    }
}
