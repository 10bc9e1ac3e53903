using System;
using System.Collections.Generic;
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// The game's Resources prefabs, named like their types as SingletonResource loads them, and
    /// the assets they point at.
    /// </summary>
    public static class GameResources
    {
        public static void Register()
        {
            UnityEngine.Resources.Register(typeof(LevelsManager).ToString(), LevelsManagerPrefab);
            UnityEngine.Resources.Register(typeof(MusicControl).ToString(), MusicControlPrefab);
            UnityEngine.Resources.Register(typeof(BoostRegistry).ToString(), BoostRegistryPrefab);
            UnityEngine.Resources.Register(typeof(ScoreManager).ToString(), ScoreManagerPrefab);
            UnityEngine.Resources.Register(typeof(JALVANEXStoreRegistry).ToString(), () => new GameObject("JALVANEXStoreRegistry", typeof(JALVANEXStoreRegistry)));
            foreach (string background in Backgrounds)
            {
                UnityEngine.Resources.Register("Backgrounds/" + background, () => new Texture2D(4, 4) { name = background });
            }
        }

        private static readonly string[] Backgrounds = { "Meadow", "Mountains", "Academy" };

        /// <summary>The levels CSV shipped beside the game's code, with its backgrounds.</summary>
        private static GameObject LevelsManagerPrefab()
        {
            GameObject go = new GameObject("LevelsManager");
            LevelsManager levels = go.AddComponent<LevelsManager>();
            levels.m_levelsCSV = UnityEngine.Resources.Load<TextAsset>("Levels/levels");
            levels.m_backgrounds = new[]
            {
                new LevelsManager.BackgroundInfo { lastLevel = 4, background = Backgrounds[0] },
                new LevelsManager.BackgroundInfo { lastLevel = 8, background = Backgrounds[1] },
            };
            levels.m_academyBackground = Backgrounds[2];
            levels.m_unlocks = new List<LevelsManager.UnlockPair>();
            levels.m_blockUnlockDesc = new LocalizedString("New block unlocked!");
            levels.m_boostUnlockDesc = new LocalizedString("New boost unlocked!");
            return go;
        }

        private static GameObject MusicControlPrefab()
        {
            GameObject go = new GameObject("MusicControl");
            MusicControl music = go.AddComponent<MusicControl>();
            music.m_titleScreen = SceneKit.Clip("TitleMusic");
            music.m_mapScreen = SceneKit.Clip("MapMusic");
            music.m_apprenticeMusic = SceneKit.Clip("ApprenticeMusic");
            music.m_inGameMusic = new[] { SceneKit.Clip("InGameMusic1"), SceneKit.Clip("InGameMusic2") };
            return go;
        }

        private static GameObject ScoreManagerPrefab()
        {
            GameObject go = new GameObject("ScoreManager");
            go.AddComponent<ScoreManager>();
            return go;
        }

        /// <summary>
        /// One boost of each kind. Each is sold by a store item under it, which adds the boost's
        /// charges when bought.
        /// </summary>
        private static GameObject BoostRegistryPrefab()
        {
            GameObject go = new GameObject("BoostRegistry");
            List<Boost> boosts = new List<Boost>();
            boosts.Add(BoostPrefab<GhostBlockBoost>("Ghost", go.transform));
            boosts.Add(BoostPrefab<ExtenderBlockBoost>("Extender", go.transform));
            boosts.Add(BoostPrefab<SupportBlockBoost>("Support", go.transform));
            boosts.Add(BoostPrefab<RandomBlockBoost>("Random", go.transform));
            boosts.Add(BoostPrefab<Reinforce>("Reinforce", go.transform));
            boosts.Add(BoostPrefab<Scaffolding>("Scaffolding", go.transform));
            boosts.Add(BoostPrefab<Shield>("Shield", go.transform));
            boosts.Add(BoostPrefab<SlowMo>("SlowMo", go.transform));
            go.AddComponent<BoostRegistry>().m_boosts = boosts.ToArray();
            return go;
        }

        private static T BoostPrefab<T>(string name, Transform parent) where T : Boost
        {
            GameObject go = new GameObject("Boost" + name);
            go.transform.parent = parent;
            GameObject item = new GameObject("StoreItem" + name);
            item.transform.parent = go.transform;
            JALVANEXStoreItemConsumable storeItem = item.AddComponent<JALVANEXStoreItemConsumable>();
            storeItem.m_key = "boost" + name;
            storeItem.m_displayName = new LocalizedString(name);
            storeItem.m_spriteName = "boost_" + name.ToLowerInvariant();
            storeItem.m_upgradeLevels = new[] { new JALVANEXStoreItem.UpgradeInfo { desc = new LocalizedString(name + " boost"), cost = 100 } };
            item.AddComponent<StoreItem_GiveBoost>();
            T boost = go.AddComponent<T>();
            boost.m_storeItem = storeItem;
            boost.m_spriteName = storeItem.m_spriteName;
            return boost;
        }
    }
}
