/*
 * Builds the game's singleton objects and its boosts in code, and registers a builder for each
 * under a path through UnityEngine.Resources.Register. Register is the entry point, and it must
 * run before anything asks for these paths. Each prefab method creates a GameObject, adds one
 * component and fills the fields that component reads, taking pieces, blocks and markers from
 * LevelPrefabs and clips and sounds from SceneKit. Boosts come through BoostPrefab, which gives
 * SceneKit.Prefab a path under Boosts/ with BuildBoost as its builder, so the level unlocks and
 * the boost registry ask for the same paths. The store registry alone is built by StoreScenes and
 * SocialScenes.
 */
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
        /// <summary>
        /// Keys are Type.ToString(), the namespace-qualified type name, so renaming a type or
        /// moving it to another namespace changes the key a loader must ask for. The builders are
        /// passed as method groups and are not called here.
        /// </summary>
        public static void Register()
        {
            UnityEngine.Resources.Register(typeof(LevelsManager).ToString(), LevelsManagerPrefab);
            UnityEngine.Resources.Register(typeof(MusicControl).ToString(), MusicControlPrefab);
            UnityEngine.Resources.Register(typeof(BoostRegistry).ToString(), BoostRegistryPrefab);
            UnityEngine.Resources.Register(typeof(ScoreManager).ToString(), ScoreManagerPrefab);
            UnityEngine.Resources.Register(typeof(ScoreVisual).ToString(), ScoreVisualPrefab);
            UnityEngine.Resources.Register(typeof(BlockSFXManager).ToString(), BlockSFXManagerPrefab);
            // The store registry's builder is a lambda: StoreScenes.RegistryPrefab builds the
            // object and SocialScenes.AddToStore is given it, and AddToStore's return value is
            // what this path yields.
            UnityEngine.Resources.Register(typeof(JALVANEXStoreRegistry).ToString(), () => SocialScenes.AddToStore(StoreScenes.RegistryPrefab()));
            // Each name in Backgrounds gets its own path, Backgrounds/Meadow,
            // Backgrounds/Mountains and Backgrounds/Academy.
            foreach (string background in Backgrounds)
            {
                // A foreach variable is a fresh variable on each pass, so each lambda keeps its
                // own name: the Meadow path yields a 4 by 4 texture named Meadow.
                UnityEngine.Resources.Register("Backgrounds/" + background, () => new Texture2D(4, 4) { name = background });
            }
        }

        /// <summary>
        /// Order matters, because LevelsManagerPrefab uses entries 0 and 1 as the level backgrounds
        /// and entry 2 as the academy's.
        /// </summary>
        private static readonly string[] Backgrounds = { "Meadow", "Mountains", "Academy" };

        /// <summary>The levels CSV shipped beside the game's code, with its backgrounds.</summary>
        private static GameObject LevelsManagerPrefab()
        {
            GameObject go = new GameObject("LevelsManager");
            LevelsManager levels = go.AddComponent<LevelsManager>();
            // Resources.Load returns null when nothing is found at Levels/levels, and then the
            // field stays null.
            levels.m_levelsCSV = UnityEngine.Resources.Load<TextAsset>("Levels/levels");
            // The two entries pair lastLevel 4 with Meadow and lastLevel 8 with Mountains, in
            // rising lastLevel order.
            levels.m_backgrounds = new[]
            {
                new LevelsManager.BackgroundInfo { lastLevel = 4, background = Backgrounds[0] },
                new LevelsManager.BackgroundInfo { lastLevel = 8, background = Backgrounds[1] },
            };
            levels.m_academyBackground = Backgrounds[2];
            // There are six unlocks, one for each of levels 1 to 6. Level 3 gives the plank piece
            // and the others give boosts, so both a block unlock text and a boost unlock text are
            // set below. The boosts come through BoostPrefab, which asks for the same Boosts/
            // paths that BoostRegistryPrefab lists.
            levels.m_unlocks = new List<LevelsManager.UnlockPair>
            {
                new LevelsManager.UnlockPair { level = 1, unlockable = BoostPrefab<SupportBlockBoost>("Support") },
                new LevelsManager.UnlockPair { level = 2, unlockable = BoostPrefab<GhostBlockBoost>("Ghost") },
                new LevelsManager.UnlockPair { level = 3, unlockable = LevelPrefabs.Piece("plank") },
                new LevelsManager.UnlockPair { level = 4, unlockable = BoostPrefab<RandomBlockBoost>("Random") },
                new LevelsManager.UnlockPair { level = 5, unlockable = BoostPrefab<ExtenderBlockBoost>("Extender") },
                new LevelsManager.UnlockPair { level = 6, unlockable = BoostPrefab<Reinforce>("Reinforce") },
            };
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
            // In-game music is an array of two tracks, unlike the single clip set for each other
            // screen.
            music.m_inGameMusic = new[] { SceneKit.Clip("InGameMusic1"), SceneKit.Clip("InGameMusic2") };
            return go;
        }

        /// <summary>The special pieces each placement bonus looks for, and the star sounds.</summary>
        private static GameObject ScoreManagerPrefab()
        {
            GameObject go = new GameObject("ScoreManager");
            ScoreManager score = go.AddComponent<ScoreManager>();
            // Each bonus gets a one-item list that holds the special piece of its name. The flag
            // and gargoyle lists are typed BlockPiece but are filled the same way.
            score.m_archPiece = new List<SpecialPiece> { Special("arch") };
            score.m_torchPiece = new List<SpecialPiece> { Special("torch") };
            score.m_gatePiece = new List<SpecialPiece> { Special("gate") };
            score.m_windowPiece = new List<SpecialPiece> { Special("window") };
            score.m_flagPiece = new List<BlockPiece> { Special("flag") };
            score.m_gargoylePiece = new List<BlockPiece> { Special("gargoyle") };
            // There are three gain sounds, GainStar1 to GainStar3, and one lose sound.
            score.m_gainStarSFX = new[] { SceneKit.Sfx("GainStar1"), SceneKit.Sfx("GainStar2"), SceneKit.Sfx("GainStar3") };
            score.m_loseStarSFX = SceneKit.Sfx("LoseStar");
            return go;
        }

        /// <summary>
        /// Every name passed in here is one of LevelPrefabs.SpecialNames, and BuildPiece adds a
        /// SpecialPiece for those names, so the cast holds for these callers.
        /// </summary>
        private static SpecialPiece Special(string name)
        {
            return (SpecialPiece)LevelPrefabs.Piece(name);
        }

        /// <summary>
        /// The score tags (one for each kind of score, a label that flies to the HUD's score), the
        /// goal effects, the inspector who slides in at the end, the parapets and shields the
        /// fanfare drops on the castle, and the counting sounds.
        /// </summary>
        private static GameObject ScoreVisualPrefab()
        {
            GameObject go = new GameObject("ScoreVisual");
            ScoreVisual visual = go.AddComponent<ScoreVisual>();
            // One ScoreTag prefab, with a single Points label holding empty text, is built once
            // and then shared: every slot the loop below fills points at this same object.
            GameObject tag = SceneKit.Prefab("Score/ScoreTag", () =>
            {
                GameObject t = new GameObject("ScoreTag");
                SceneKit.Label("Points", t.transform, string.Empty);
                return t;
            });
            // kinds is the number of ScoreVisual.ScoreType values, so adding a value to that enum
            // lengthens both arrays sized from it.
            int kinds = Enum.GetValues(typeof(ScoreVisual.ScoreType)).Length;
            visual.m_scoreFXPrefabs = new GameObject[kinds];
            for (int i = 0; i < kinds; i++)
            {
                visual.m_scoreFXPrefabs[i] = tag;
            }
            visual.m_scoreArriveFXPrefabs = new GameObject[kinds];
            // This array has one slot for each goal type, and every slot holds the same GoalMet
            // marker.
            visual.m_goalFXPrefabs = new GameObject[Enum.GetValues(typeof(GoalContext.eGoalType)).Length];
            for (int i = 0; i < visual.m_goalFXPrefabs.Length; i++)
            {
                visual.m_goalFXPrefabs[i] = LevelPrefabs.Marker("GoalMet");
            }
            // Shader.Find looks the shader up by name at run time and returns null if that shader
            // is not in the build.
            visual.m_highlightMat = new Material(Shader.Find("Unlit/Transparent Colored"));
            // The sprite sits on a child of the Inspector object. Its TweenPosition starts from x
            // -800 and runs for 0.5 seconds.
            visual.m_inspectorSpritePrefab = SceneKit.Prefab("Score/Inspector", () =>
            {
                GameObject inspector = new GameObject("Inspector");
                GameObject sprite = SceneKit.Obj("InspectorSprite", inspector.transform);
                sprite.AddComponent<UISprite>().spriteName = "inspector";
                TweenPosition slide = sprite.AddComponent<TweenPosition>();
                slide.from = new Vector3(-800f, 0f, 0f);
                slide.duration = 0.5f;
                return inspector;
            });
            visual.m_inspectorGrumble = SceneKit.Sfx("Grumble");
            // There are four reaction sounds, Reaction0 to Reaction3.
            visual.m_inspectorReactionSFX = new[] { SceneKit.Sfx("Reaction0"), SceneKit.Sfx("Reaction1"), SceneKit.Sfx("Reaction2"), SceneKit.Sfx("Reaction3") };
            // There are four parapet markers, one plain and one each for left, right and both. The
            // shields are a one-item array.
            visual.m_parapetPrefab = LevelPrefabs.Marker("Parapet");
            visual.m_parapetPrefabLeft = LevelPrefabs.Marker("ParapetLeft");
            visual.m_parapetPrefabRight = LevelPrefabs.Marker("ParapetRight");
            visual.m_parapetPrefabBoth = LevelPrefabs.Marker("ParapetBoth");
            visual.m_shieldPrefabs = new[] { LevelPrefabs.Marker("Shield") };
            visual.m_scoreBlock = SceneKit.Sfx("ScoreBlock");
            visual.m_scoreAllCount = SceneKit.Sfx("ScoreCount");
            visual.m_scoreSpecialCount = SceneKit.Sfx("ScoreSpecial");
            visual.m_scoreCollection = SceneKit.Sfx("ScoreCollection");
            visual.m_scoreHole = SceneKit.Sfx("ScoreHole");
            visual.m_scoreNegative = SceneKit.Sfx("ScoreNegative");
            visual.m_scoreSpecialBlock = SceneKit.Sfx("ScoreSpecialBlock");
            visual.m_scoreSpecialBlockBonus = SceneKit.Sfx("ScoreSpecialBonus");
            visual.m_goalSFX = SceneKit.Sfx("GoalMet");
            return go;
        }

        /// <summary>A loop for each special piece, played while one of them scores in the castle.</summary>
        private static GameObject BlockSFXManagerPrefab()
        {
            GameObject go = new GameObject("BlockSFXManager");
            BlockSFXManager sfx = go.AddComponent<BlockSFXManager>();
            // The loop prefab's AudioSource loops, and its BasicSound has play on enable turned
            // off.
            sfx.m_baseSFXObj = SceneKit.Prefab("Sfx/SpecialLoop", () =>
            {
                GameObject loop = new GameObject("SpecialLoop");
                loop.AddComponent<AudioSource>().loop = true;
                loop.AddComponent<BasicSound>().m_playOnEnable = false;
                return loop;
            });
            // m_pieces and m_sfx are filled together in SpecialNames order, so index i of one
            // matches index i of the other: gate goes with gateLoop, window with windowLoop, and
            // so on.
            sfx.m_pieces = new List<BlockPiece>();
            sfx.m_sfx = new List<AudioClip>();
            foreach (string name in LevelPrefabs.SpecialNames)
            {
                sfx.m_pieces.Add(LevelPrefabs.Piece(name));
                sfx.m_sfx.Add(SceneKit.Clip(name + "Loop"));
            }
            return go;
        }

        /// <summary>
        /// One boost of each kind, each a prefab of its own (as the levels' unlocks point at
        /// them); a block boost carries its piece, a grid boost the collider that takes the tap on
        /// the board while it aims and the square its cursor shows on each cell it acts on. Each is
        /// sold by a store item under it, which adds the boost's charges when bought.
        /// </summary>
        private static GameObject BoostRegistryPrefab()
        {
            GameObject go = new GameObject("BoostRegistry");
            // Eight boosts are listed, the four block boosts first. Ghost, Extender, Support,
            // Random and Reinforce ask for the same Boosts/ paths as the level unlocks.
            go.AddComponent<BoostRegistry>().m_boosts = new Boost[]
            {
                BoostPrefab<GhostBlockBoost>("Ghost"),
                BoostPrefab<ExtenderBlockBoost>("Extender"),
                BoostPrefab<SupportBlockBoost>("Support"),
                BoostPrefab<RandomBlockBoost>("Random"),
                BoostPrefab<Reinforce>("Reinforce"),
                BoostPrefab<Scaffolding>("Scaffolding"),
                BoostPrefab<Shield>("Shield"),
                BoostPrefab<SlowMo>("SlowMo"),
            };
            return go;
        }

        /// <summary>
        /// Gets the prefab at Boosts/&lt;name&gt;, with BuildBoost&lt;T&gt; as its builder, and
        /// returns the T component on it. The name must be a key of BoostItems, because BuildBoost
        /// indexes that dictionary and throws KeyNotFoundException on a missing key.
        /// </summary>
        private static T BoostPrefab<T>(string name) where T : Boost
        {
            return SceneKit.Prefab("Boosts/" + name, () => BuildBoost<T>(name)).GetComponent<T>();
        }

        /// <summary>What each boost's store item says of it: its name, what it does and its price.</summary>
        private static readonly Dictionary<string, string[]> BoostItems = new Dictionary<string, string[]>
        {
            { "Ghost", new[] { "Ghost", "A piece that passes through blocks until you touch it", "100" } },
            { "Extender", new[] { "Extender", "A block that grows upward into the empty cells above it", "100" } },
            { "Support", new[] { "Support", "A piece that takes weight off the blocks beside it", "100" } },
            { "Random", new[] { "Random", "A piece that changes shape until you take it", "100" } },
            { "Reinforce", new[] { "Reinforce", "Makes the tapped block and the two under it bear three times the weight", "150" } },
            { "Scaffolding", new[] { "Scaffolding", "Fills the gap under a block with scaffolding", "150" } },
            { "Shield", new[] { "Shield", "Shields the block you tap", "150" } },
            { "SlowMo", new[] { "Slow Motion", "Slows play down for ten seconds", "150" } },
        };

        /// <summary>
        /// The boost sits on the root object and its store item on a child, and each field links
        /// them: the boost holds the item and copies the item's sprite name. Each later step tests
        /// the boost with as, so one type can take several steps. They run in a fixed order: block,
        /// in-game, grid, then the specific boosts.
        /// </summary>
        private static GameObject BuildBoost<T>(string name) where T : Boost
        {
            GameObject go = new GameObject("Boost" + name);
            GameObject item = new GameObject("StoreItem" + name);
            item.transform.parent = go.transform;
            JALVANEXStoreItemConsumable storeItem = item.AddComponent<JALVANEXStoreItemConsumable>();
            // Every name here comes from the boost's name: for Ghost the key is boostGhost, the
            // sprite boost_ghost and the overlay overlay_ghost.
            storeItem.m_key = "boost" + name;
            storeItem.m_displayName = new LocalizedString(BoostItems[name][0]);
            storeItem.m_spriteName = "boost_" + name.ToLowerInvariant();
            // There is a single upgrade level, and its text and cost come from BoostItems.
            // int.Parse turns a price string such as 150 into the number 150, and it throws
            // FormatException on text that isn't a number.
            storeItem.m_upgradeLevels = new[] { new JALVANEXStoreItem.UpgradeInfo { desc = new LocalizedString(BoostItems[name][1]), cost = int.Parse(BoostItems[name][2]) } };
            item.AddComponent<StoreItem_GiveBoost>();
            T boost = go.AddComponent<T>();
            boost.m_storeItem = storeItem;
            boost.m_spriteName = storeItem.m_spriteName;
            boost.m_visualOverlaySprite = "overlay_" + name.ToLowerInvariant();
            // A block boost carries the piece of its lowercased name, so that name must be a key
            // of LevelPrefabs' shapes. Ghost gets the ghost piece, and a name that isn't a key
            // throws when its piece is built.
            BlockBoost block = boost as BlockBoost;
            if (block != null)
            {
                block.m_block = LevelPrefabs.Piece(name.ToLowerInvariant());
                block.m_placeSfx = SceneKit.Sfx("Place" + name);
            }
            InGameBoost inGame = boost as InGameBoost;
            if (inGame != null)
            {
                inGame.m_sfxActivate = SceneKit.Sfx("Activate" + name);
            }
            InGameGridBoost grid = boost as InGameGridBoost;
            if (grid != null)
            {
                // Over the whole screen, behind the HUD's buttons; on only while the boost aims.
                SceneKit.Collider(go, 1200f, 720f);
                BoxCollider box = go.GetComponent<BoxCollider>();
                box.center = new Vector3(0f, 0f, 10f);
                box.enabled = false;
                grid.m_gridCollider = box;
                grid.m_sfxSelect = SceneKit.Sfx("Select" + name);
                grid.m_squareOverlay = LevelPrefabs.Marker("BoostSquare");
                // A grid boost starts with only the tapped cell, offset (0, 0). The Reinforce and
                // Scaffolding steps run after this one, so their lists replace it.
                grid.m_affectedSquares = new[] { Vector2.zero };
            }
            Reinforce reinforce = boost as Reinforce;
            if (reinforce != null)
            {
                // The tapped cell and the two under it.
                reinforce.m_affectedSquares = new[] { new Vector2(0f, 0f), new Vector2(0f, -1f), new Vector2(0f, -2f) };
                reinforce.m_bonusWeightMultiplier = 2f;
            }
            Scaffolding scaffolding = boost as Scaffolding;
            if (scaffolding != null)
            {
                // The whole column: the cursor shows the cells of it that the scaffolding would fill.
                scaffolding.m_affectedSquares = new Vector2[17];
                // i runs from 0 to 16, so the offsets run from y -8 (i = 0) through 0 (i = 8) to y
                // 8 (i = 16), which is eight cells on each side of the tapped one.
                for (int i = 0; i < scaffolding.m_affectedSquares.Length; i++)
                {
                    scaffolding.m_affectedSquares[i] = new Vector2(0f, i - 8);
                }
                // Scaffolding gets its own block prefab and the two sprite names it picks from.
                // scaffold_1 is also the prefab's starting sprite.
                scaffolding.m_scaffoldBlockPrefab = ScaffoldBlockPrefab();
                scaffolding.m_blockSpriteNames = new[] { "scaffold_1", "scaffold_2" };
            }
            SlowMo slow = boost as SlowMo;
            if (slow != null)
            {
                // The slow factor is 0.3 and the duration is 10, which matches the ten seconds the
                // store text gives.
                slow.m_slowFactor = 0.3f;
                slow.m_duration = 10f;
                slow.m_sfxTick = SceneKit.Sfx("SlowMoTick");
                slow.m_sfxEnd = SceneKit.Sfx("SlowMoEnd");
            }
            return go;
        }

        /// <summary>A block of scaffolding, of wood, with its sprite set (the boost names it as it places it).</summary>
        private static ScaffoldBlock ScaffoldBlockPrefab()
        {
            // LevelPrefabs.BlockObject builds the ScaffoldBlock with wood as its type, so the
            // scaffolding takes wood's weight and support limit.
            return SceneKit.Prefab("Boosts/ScaffoldBlock", () => LevelPrefabs.BlockObject<ScaffoldBlock>("scaffold", "wood", "scaffold_1").gameObject).GetComponent<ScaffoldBlock>();
        }
    }
}
