using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>The online and social objects: the sign-in offer's join to the title, the map's friend portraits, gates and Messages, the level popup's friends' scores, the gate and quest panels.</summary>
    public static class SocialScenes
    {
        /// <summary>The map's gate stands after the fourth level, the last of the meadow: the way into the mountains.</summary>
        private const int kGateAfterLevel = 3;

        /// <summary>Rows of the level popup's friends' scores (its top five) and of the Messages panel.</summary>
        private const int kScoreRows = 5;
        private const int kMessageRows = 6;

        public static void AddToMap(Transform root, ViewModel viewModel)
        {
            Transform mapPanel = root.Find("Map/MapPanel");
            // A friend's portrait on each level, shown while a friend stopped there.
            foreach (MapLevel level in mapPanel.GetComponentsInChildren<MapLevel>(true))
            {
                SceneKit.Build("Friend" + (level.m_levelNum + 1), level.transform, go =>
                {
                    go.transform.localPosition = new Vector3(60f, 40f, 0f);
                    MapFriendPicture picture = go.AddComponent<MapFriendPicture>();
                    picture.textureBinding = Picture(go);
                    picture.visBinding = go.AddComponent<NguiVisibilityBinding>();
                    SceneKit.Text("FriendName", go.transform, "FriendScore.Name");
                    SceneKit.Text("FriendScore", go.transform, "FriendScore.Score");
                });
            }

            Transform menu = root.Find("Menu");
            GameObject messages = SceneKit.Button("MessagesButton", menu, menu.gameObject, "MessagesButtonPressed");
            messages.transform.localPosition = new Vector3(-540f, 200f, 0f);
            SceneKit.Text("MessagesCount", messages.transform, "Requests.ActiveRequests.Count");

            SignInStatus(menu.Find("LeaderboardsPanel"));

            // The gate between the two areas, in the second area as its entrance; none without the
            // levels it stands between (a levels file that fails its check loads no levels).
            Transform area = mapPanel.Find("Area2");
            Transform before = mapPanel.Find("Area1/Level" + (kGateAfterLevel + 1));
            Transform after = mapPanel.Find("Area2/Level" + (kGateAfterLevel + 2));
            if (after == null)
            {
                return;
            }
            SceneKit.Build("Gate", area, go =>
            {
                go.transform.localPosition = (before.localPosition + after.localPosition) / 2f;
                MapGate gate = go.AddComponent<MapGate>();
                gate.m_afterLevelNum = kGateAfterLevel;
                // Each quest replays one of the first levels to its first star's score.
                LevelsManagerContext levels = SingletonResource<LevelsManager>.Instance.GetContext();
                gate.m_questLevels = new[] { 0, 1, 2 };
                gate.m_questScores = new int[gate.m_questLevels.Length];
                for (int i = 0; i < gate.m_questLevels.Length; i++)
                {
                    gate.m_questScores[i] = levels.LevelCollection.GetItem(gate.m_questLevels[i]).Star1;
                }
                gate.m_item = UnblockItem();
                GameObject node = SceneKit.Obj("GatePath", go.transform);
                node.transform.localPosition = (before.localPosition - go.transform.localPosition) / 2f;
                gate.m_moveNodes = new[] { node };
                SceneKit.Collider(go, 100f, 100f);
                go.AddComponent<UIButtonMessage>().functionName = "OnGateSelect";
                go.AddComponent<UISprite>().spriteName = "gate";
                SceneKit.Text("GateState", go.transform, "P_ActiveState_InCode");
                SceneKit.Text("GateFriendsHelped", go.transform, "FriendsAcquired");
                SceneKit.Text("GateFriendsNeeded", go.transform, "FriendsRequired");
            });
        }

        public static void AddPopups(PopupManager popups)
        {
            Transform p = popups.transform;
            GameObject target = popups.gameObject;

            // The level popup's top five of the player and their friends for the level.
            Transform scores = SceneKit.Obj("FriendsScores", popups.m_LevelInfoPopupPanel.transform).transform;
            for (int i = 0; i < kScoreRows; i++)
            {
                string row = "LevelsInfo.LevelCollection.SelectedItem.HighScores." + i + ".";
                Transform r = Row("Score" + (i + 1), scores, row.TrimEnd('.'));
                SceneKit.Text("ScoreRank", r, row + "Rank");
                SceneKit.Text("ScoreName", r, row + "Name");
                SceneKit.Text("ScorePoints", r, row + "Score");
                Picture(SceneKit.Obj("ScorePicture", r)).Path = row + "ImageURL";
                Row("ScoreIsMe", r, row + "IsMe").gameObject.AddComponent<UISprite>().spriteName = "me";
            }
            MenuScene.Stack(scores, 40f);

            // Messages: the requests from friends, each with the friend's picture; all are selected and accepted together.
            GameObject messages = popups.m_MessagesPanel = MenuScene.Panel("MessagesPanel", p);
            SceneKit.Label("MessagesTitle", messages.transform, "Messages");
            for (int i = 0; i < kMessageRows; i++)
            {
                string row = "Requests.ActiveRequests." + i + ".";
                Transform r = Row("Message" + (i + 1), messages.transform, row.TrimEnd('.'));
                SceneKit.Text("MessageText", r, row + "Message");
                Picture(SceneKit.Obj("MessagePicture", r)).Path = row + "ImgURL";
                Row("MessageGift", r, row + "IsIncoming").gameObject.AddComponent<UISprite>().spriteName = "gift";
                Row("MessageSelected", r, row + "IsSelected").gameObject.AddComponent<UISprite>().spriteName = "tick";
            }
            SceneKit.Command("MessagesSelectAllButton", messages.transform, "Requests.SelectAll");
            SceneKit.Command("MessagesAcceptButton", messages.transform, "Requests.AcceptSelected");
            MenuScene.BackButton(SceneKit.Button("MessagesCloseButton", messages.transform, target, "DismissMessagesPanel"));
            MenuScene.Stack(messages.transform, 60f);

            // The gate's panel: its friends, its quests, or buying the way through.
            const string gate = "GateInfo.GateCollection.SelectedItem.";
            GameObject gatePanel = popups.m_GatePanel = MenuScene.Panel("GatePanel", p);
            SceneKit.Label("GateText", gatePanel.transform, "The way on is blocked! Ask friends for help, do quests, or clear it now.");
            SceneKit.Button("GateFriendsButton", gatePanel.transform, target, "ShowFriendsPanel");
            SceneKit.Button("GateQuestsButton", gatePanel.transform, target, "ShowQuestsPanel");
            SceneKit.Build("GateBuyButton", gatePanel.transform, go =>
            {
                SceneKit.Collider(go, 100f, 60f);
                StoreButton buy = go.AddComponent<StoreButton>();
                buy.m_storeItem = UnblockItem();
                buy.m_title = SceneKit.Label("GateBuyName", go.transform, "");
                buy.m_cost = SceneKit.Label("GateBuyCost", go.transform, "");
            });
            MenuScene.BackButton(SceneKit.Button("GateCloseButton", gatePanel.transform, target, "DismissGatePanel"));
            MenuScene.Stack(gatePanel.transform, 80f);

            GameObject friends = popups.m_FriendsPanel = MenuScene.Panel("FriendsPanel", p);
            SceneKit.Text("FriendsHelped", friends.transform, gate + "FriendsAcquired");
            SceneKit.Text("FriendsNeeded", friends.transform, gate + "FriendsRequired");
            for (int i = 0; i < SocialGateManagerContext.FriendsRequired; i++)
            {
                string portrait = gate + "FriendPortraitCollection." + i + ".";
                Picture(Row("Helper" + (i + 1), friends.transform, portrait + "P_Acquired").gameObject).Path = portrait + "P_ImageURL";
            }
            SceneKit.Command("FriendsAskButton", friends.transform, "GateInfo.GateHelpPressed");
            MenuScene.BackButton(SceneKit.Command("FriendsCloseButton", friends.transform, gate + "UnlockGateFriends"));
            MenuScene.Stack(friends.transform, 60f);

            GameObject quests = popups.m_QuestsPanel = MenuScene.Panel("QuestsPanel", p);
            for (int i = 0; i < 3; i++)
            {
                string quest = gate + "QuestCollection." + i + ".";
                Transform q = SceneKit.Obj("Quest" + (i + 1), quests.transform).transform;
                SceneKit.Text("QuestNumber", q, quest + "QuestIndex");
                SceneKit.Text("QuestTarget", q, quest + "ScoreTarget");
                SceneKit.Text("QuestState", q, quest + "P_State_InCode");
            }
            SceneKit.Text("QuestsNextIn", quests.transform, gate + "NextQuestTime");
            SceneKit.Command("QuestsPlayButton", quests.transform, "GateInfo.PlayQuestOKPressed");
            MenuScene.BackButton(SceneKit.Command("QuestsCloseButton", quests.transform, gate + "UnlockGateQuests"));
            MenuScene.Stack(quests.transform, 60f);
        }

        public static void AddToTitle(TitleControlUI title)
        {
        }

        /// <summary>The store's item that clears the selected gate, bought in the phone's store; a child of the store registry.</summary>
        public static GameObject AddToStore(GameObject registry)
        {
            GameObject go = new GameObject("UnblockGate");
            go.transform.parent = registry.transform;
            JALVANEXStoreItemIAP item = go.AddComponent<JALVANEXStoreItemIAP>();
            item.m_productId = "uc.unblock";
            item.m_bConsumable = true;
            item.m_displayName = new LocalizedString("Clear the way");
            item.m_spriteName = "unblock_gate";
            go.AddComponent<StoreItem_UnblockGate>();
            return registry;
        }

        private static JALVANEXStoreItem UnblockItem()
        {
            return SingletonResource<JALVANEXStoreRegistry>.Instance.transform.Find("UnblockGate").GetComponent<JALVANEXStoreItem>();
        }

        /// <summary>
        /// The leaderboards panel's sign-in status: while signed out of Facebook or Xbox Live, its
        /// sign-in button and text; the overall scores while signed in to either, else a notice.
        /// </summary>
        private static void SignInStatus(Transform panel)
        {
            SceneKit.Build("SignInStatus", panel, go =>
            {
                SocialControlUI status = go.AddComponent<SocialControlUI>();
                status.m_signInFBLabel = SceneKit.Label("FacebookSignInText", go.transform, "Sign in with Facebook to play with your friends").gameObject;
                status.m_FBbutton = SceneKit.Command("LeaderboardFacebookButton", go.transform, "Social.FBSignIn");
                status.m_signInXBliveLabel = SceneKit.Label("XboxSignInText", go.transform, "Sign in to Xbox Live for the leaderboards").gameObject;
                status.m_XBLbutton = SceneKit.Command("LeaderboardXboxButton", go.transform, "Social.XBLSignIn");
                Transform signedIn = (status.m_leaderboardSignedInStuff = SceneKit.Obj("SignedIn", go.transform)).transform;
                SceneKit.Command("OverallScoresButton", signedIn, "LevelsInfo.GetHighTotalScores");
                for (int i = 0; i < kScoreRows; i++)
                {
                    string row = "LevelsInfo.HighTotalScores." + i + ".";
                    Transform r = Row("Overall" + (i + 1), signedIn, row.TrimEnd('.'));
                    SceneKit.Text("OverallRank", r, row + "Rank");
                    SceneKit.Text("OverallName", r, row + "Name");
                    SceneKit.Text("OverallPoints", r, row + "Score");
                }
                MenuScene.Stack(signedIn, 40f);
                status.m_leaderboardSignedOutStuff = SceneKit.Label("SignedOut", go.transform, "Sign in to see the leaderboards").gameObject;
                MenuScene.Stack(go.transform, 60f);
            });
        }

        /// <summary>An object whose children show while the value at path holds (an item is there, a flag is set).</summary>
        private static Transform Row(string name, Transform parent, string path)
        {
            GameObject go = SceneKit.Obj(name, parent);
            go.AddComponent<NguiVisibilityBinding>().Path = path;
            return go.transform;
        }

        /// <summary>A picture downloaded from the address its binding's path gives.</summary>
        private static NguiWWWTextureBinding Picture(GameObject go)
        {
            go.AddComponent<UITexture>();
            return go.AddComponent<NguiWWWTextureBinding>();
        }
    }
}
