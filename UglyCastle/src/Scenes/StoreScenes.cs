using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>The store's objects: the store buttons on the screens that sell items, and the lives shown where the game shows them.</summary>
    public static class StoreScenes
    {
        /// <summary>
        /// The store (Resources/JALVANEXStoreRegistry): an item under it for each thing sold
        /// outside the boosts, which their own prefabs sell. The phone store's products are the
        /// ids of products.txt, priced in US cents; keeping on after a failure costs skulls, the
        /// in-game currency that the packs buy.
        /// </summary>
        public static GameObject RegistryPrefab()
        {
            GameObject go = new GameObject("JALVANEXStoreRegistry", typeof(JALVANEXStoreRegistry));
            Product(go, "RefillLives", "uc.lives", true, "Refill Lives", "All your lives back now", 99).gameObject.AddComponent<StoreItem_GiveLives>();
            Product(go, "NoAds", "uc.noads", false, "Remove Ads", "No more ads, for good", 199).gameObject.AddComponent<StoreItem_NoAds>();
            Product(go, "SkullsSmall", "uc.skulls.small", true, "Bag of Skulls", "A bag of skulls to spend", 99);
            Product(go, "SkullsLarge", "uc.skulls.large", true, "Chest of Skulls", "A chest of skulls to spend", 499);
            JALVANEXStoreItemConsumable keepPlaying = Item<JALVANEXStoreItemConsumable>(go, "KeepPlaying", "Keep Playing", "More time, pieces or blocks to finish the castle", 50);
            keepPlaying.gameObject.AddComponent<StoreItem_GiveFailBoost>();
            return go;
        }

        /// <summary>The lives button's countdown to the next life; the store's buttons under the menu.</summary>
        public static void AddToMap(Transform root, ViewModel viewModel)
        {
            Transform menu = root.Find("Menu");
            SceneKit.Text("NextLife", menu.Find("LivesButton"), "PlayerInfo.NextLifeTime");
            Transform store = SceneKit.Obj("Store", menu).transform;
            store.localPosition = new Vector3(-480f, -160f, 0f);
            StoreButton noAds = Button("NoAdsButton", store, "NoAds", false);
            noAds.m_isPurchasedSprite = SceneKit.Sprite("Owned", noAds.transform, "tick");
            Button("SkullsSmallButton", store, "SkullsSmall", false);
            Button("SkullsLargeButton", store, "SkullsLarge", false);
            MenuScene.Stack(store, 80f);
        }

        /// <summary>The lives panel's refill, and what shows while a purchase goes on.</summary>
        public static void AddPopups(PopupManager popups)
        {
            Button("RefillLivesButton", popups.m_LivesPopupPanel.transform, "RefillLives", false);
            // The boost-out prompt sells the boost it is about: its button takes that boost's item
            // when the prompt opens.
            GameObject buyBoost = SceneKit.Obj("BoostOutBuyButton", popups.m_GetMorePopupPanel.transform);
            SceneKit.Collider(buyBoost, 160f, 60f);
            Describe(buyBoost, (JALVANEXStoreItem)null, true);
            GameObject processing = SceneKit.Obj("Processing", popups.transform);
            processing.AddComponent<NguiVisibilityBinding>().Path = "IsProcessing";
            SceneKit.Label("ProcessingText", processing.transform, "Processing...");
        }

        /// <summary>Keeping on after a failure: the failed panel's keep-playing button, and the get-more panel's.</summary>
        public static void AddToHud(Transform hud, InGameViewModel viewModel)
        {
            Describe(hud.Find("LevelFailed/FailedPanel/KeepPlayingButton").gameObject, "KeepPlaying", true);
            Button("GetMoreBuyButton", hud.Find("GetMore/GetMorePanel"), "KeepPlaying", true);
        }

        private static JALVANEXStoreItemIAP Product(GameObject registry, string key, string productId, bool consumable, string title, string desc, int cents)
        {
            JALVANEXStoreItemIAP item = Item<JALVANEXStoreItemIAP>(registry, key, title, desc, cents);
            item.m_productId = productId;
            item.m_bConsumable = consumable;
            return item;
        }

        private static T Item<T>(GameObject registry, string key, string title, string desc, int cost) where T : JALVANEXStoreItem
        {
            T item = SceneKit.Obj(key, registry.transform).AddComponent<T>();
            item.m_key = key;
            item.m_displayName = new LocalizedString(title);
            item.m_upgradeLevels = new[] { new JALVANEXStoreItem.UpgradeInfo { desc = new LocalizedString(desc), cost = cost } };
            return item;
        }

        /// <summary>A store button for the registry's item of that key.</summary>
        private static StoreButton Button(string name, Transform parent, string item, bool currency)
        {
            GameObject go = SceneKit.Obj(name, parent);
            SceneKit.Collider(go, 160f, 60f);
            return Describe(go, item, currency);
        }

        /// <summary>
        /// Makes a tappable object a store button: it shows the item's name, description and price
        /// (or its cost and the currency's sprite), and a tap buys it.
        /// </summary>
        private static StoreButton Describe(GameObject go, string item, bool currency)
        {
            return Describe(go, SingletonResource<JALVANEXStoreRegistry>.Instance.transform.Find(item).GetComponent<JALVANEXStoreItem>(), currency);
        }

        private static StoreButton Describe(GameObject go, JALVANEXStoreItem item, bool currency)
        {
            StoreButton button = go.AddComponent<StoreButton>();
            button.m_storeItem = item;
            button.m_title = SceneKit.Label("Name", go.transform, string.Empty);
            button.m_desc = SceneKit.Label("Desc", go.transform, string.Empty);
            button.m_cost = SceneKit.Label("Cost", go.transform, string.Empty);
            if (currency)
            {
                button.m_currencyType = SceneKit.Sprite("Currency", go.transform, string.Empty);
            }
            return button;
        }
    }
}
