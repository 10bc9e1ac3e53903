/*
 * Describes every level as data: a LevelRow names its scene, draws its ground as character rows
 * that Cell maps to landscape types, and holds delegates that, given the level's object or
 * transform, add its goal, fail and effect parts. Goal and Fail add a component of the requested
 * type and fill its common fields, and Goal returns that component so a row or Construct can set
 * more. Ripples and Banner build decor under the level's transform through SceneKit and make it
 * sway with Bob. Building Rows only creates these delegates; nothing is added until a caller
 * invokes them.
 */
using System;
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// One level scene: its name in the levels CSV, its landscape (rows of characters, the top row
    /// first, row 0 last; see Cell), the throne's cell, the pieces it deals, its goals, its fail
    /// condition, how pieces are delivered and how the player moves them, and the effects it holds.
    /// </summary>
    public sealed class LevelRow
    {
        public string Scene;
        /// <summary>
        /// Rows here are 16 characters wide and the last string is row 0, so in Level04 the 'p' of
        /// "..p.....ff......" sits at x 2, y 2.
        /// </summary>
        public string[] Ground;
        /// <summary>
        /// In each row here ThroneY is the row just above the full ground rows: 2 over two rows,
        /// and 1 over Level08's single row.
        /// </summary>
        public int ThroneX;
        public int ThroneY;
        /// <summary>
        /// Has no default, unlike Specials and Goals, which start empty so a row setting neither
        /// still holds arrays rather than null; every row here sets Pieces.
        /// </summary>
        public string[] Pieces;
        public string[] Specials = new string[0];
        /// <summary>
        /// Each action adds one goal component to the GameObject it is given, through Goal or
        /// Construct.
        /// </summary>
        public Action<GameObject>[] Goals = new Action<GameObject>[0];
        /// <summary>
        /// Adds one fail component through Fail; Level01, 05, 06 and 08 leave it null.
        /// </summary>
        public Action<GameObject> Fail;
        /// <summary>
        /// A component type, not an instance; Level01 and Level08 keep this default.
        /// </summary>
        public Type Delivery = typeof(BlockSimpleSpawn);
        public BlockManager.MoveMode Mode = BlockManager.MoveMode.DRAG;
        public bool GroundKills;
        /// <summary>An apprentice level: its own music, and a failure restarts it at once.</summary>
        public bool Academy;
        /// <summary>
        /// Set only by Level03 (Ripples) and Level08 (Banner).
        /// </summary>
        public Action<Transform> Effects;
        /// <summary>The level's tutorial chains (BoostScenes builds them in the level).</summary>
        public Action<Transform> Tutorials;
    }

    /// <summary>
    /// The level scenes, as few as it takes for every goal kind, fail condition, delivery style and
    /// input mode the scripts offer to be in one of them.
    /// </summary>
    public static class LevelTable
    {
        /// <summary>The landscape cell a character stands for.</summary>
        public static BlockManager.eLandscapeBlockTypes Cell(char c)
        {
            // Case-sensitive: 'f' is GOALFILL but 'F' is GOALFILL_PREPLACED, and '.' or any
            // unlisted character gives NONE, as in the upper rows of Level04 and Level07.
            switch (c)
            {
                case 'g': return BlockManager.eLandscapeBlockTypes.GRASS;
                case 's': return BlockManager.eLandscapeBlockTypes.SNOW;
                case 'r': return BlockManager.eLandscapeBlockTypes.ROCK;
                case 'm': return BlockManager.eLandscapeBlockTypes.MARSH;
                case 'w': return BlockManager.eLandscapeBlockTypes.WATER;
                case 'p': return BlockManager.eLandscapeBlockTypes.PREPLACEDSTONE;
                case 'd': return BlockManager.eLandscapeBlockTypes.GOALDEST;
                case 'f': return BlockManager.eLandscapeBlockTypes.GOALFILL;
                case 'F': return BlockManager.eLandscapeBlockTypes.GOALFILL_PREPLACED;
                default: return BlockManager.eLandscapeBlockTypes.NONE;
            }
        }

        /// <summary>
        /// The LevelPrefabs.Piece calls sit inside lambdas, so prefabs are looked up only when a
        /// goal delegate runs, not when this array is built.
        /// </summary>
        public static readonly LevelRow[] Rows =
        {
            // No goal of its own: the level makes the default score goal.
            new LevelRow
            {
                // The throne is at x 7, y 2: the cell just above the two grass rows, which are
                // rows 1 and 0.
                Scene = "Level01", ThroneX = 7, ThroneY = 2,
                Pieces = new[] { "bar", "square", "ell", "tee" },
                Academy = true, Tutorials = BoostScenes.FirstSteps,
                Ground = new[]
                {
                    "gggggggggggggggg",
                    "gggggggggggggggg",
                },
            },
            new LevelRow
            {
                Scene = "Level02", ThroneX = 7, ThroneY = 2,
                Pieces = new[] { "bar", "square", "ell" },
                Goals = new Action<GameObject>[] { go => Goal<GoalHeight>(go, "Height", 6) },
                Fail = go => Fail<FailTimer>(go, 60, 30),
                Delivery = typeof(BlockSimpleMovingSpawn), Mode = BlockManager.MoveMode.SLIDE,
                Ground = new[]
                {
                    "rrrssssssssssrrr",
                    "rrrrrrrrrrrrrrrr",
                },
            },
            new LevelRow
            {
                Scene = "Level03", ThroneX = 3, ThroneY = 2,
                Pieces = new[] { "plank", "bar", "square" },
                Goals = new Action<GameObject>[] { go => Goal<GoalSpanRivers>(go, "Span the river", 0) },
                Fail = go => Fail<FailPieceCount>(go, 3, 2),
                Delivery = typeof(BlockXChoice),
                Effects = Ripples, Tutorials = BoostScenes.RiverHints,
                Ground = new[]
                {
                    "gggggwwwwggggggg",
                    "gggggwwwwggggggg",
                },
            },
            new LevelRow
            {
                Scene = "Level04", ThroneX = 6, ThroneY = 2,
                Pieces = new[] { "square", "bar", "tee" },
                Goals = new Action<GameObject>[] { go => Goal<GoalFill>(go, "Fill the area", 0) },
                Fail = go => Fail<FailBrokenBlocks>(go, 3, 3),
                Delivery = typeof(BlockXDrop),
                Ground = new[]
                {
                    "........ff......",
                    "..p.....ff......",
                    "gggggggggggggggg",
                    "gggggggggggggggg",
                },
            },
            new LevelRow
            {
                Scene = "Level05", ThroneX = 7, ThroneY = 2,
                Pieces = new[] { "bar", "ell" },
                Specials = new[] { "window", "torch" },
                Goals = new Action<GameObject>[] { go => Goal<GoalPieceCount>(go, "Gates", 2).m_piecePrefab = (SpecialPiece)LevelPrefabs.Piece("gate") },
                Delivery = typeof(BlockXStack),
                Ground = new[]
                {
                    "mmmmmggggggmmmmm",
                    "gggggggggggggggg",
                },
            },
            new LevelRow
            {
                Scene = "Level06", ThroneX = 7, ThroneY = 2,
                Pieces = new[] { "square", "tee" },
                Specials = new[] { "flag", "arch" },
                Goals = new Action<GameObject>[] { go => Construct(go) },
                Delivery = typeof(BlockAssemlyLine), Academy = true, Tutorials = BoostScenes.GateHints,
                Ground = new[]
                {
                    "gggggggggggggggg",
                    "gggggggggggggggg",
                },
            },
            new LevelRow
            {
                Scene = "Level07", ThroneX = 7, ThroneY = 2,
                Pieces = new[] { "bar", "square", "ell", "tee" },
                Specials = new[] { "gargoyle" },
                Goals = new Action<GameObject>[] { go => Goal<GoalDestination>(go, "Reach the crowns", 0) },
                Fail = go => Fail<FailTimer>(go, 180, 30), Academy = true,
                Delivery = typeof(BlockSushiBoat), Tutorials = BoostScenes.BoostAcademy,
                Ground = new[]
                {
                    ".....d..........",
                    ".............pp.",
                    "..............p.",
                    "..........d...p.",
                    "ssssssssssssssss",
                    "ssssssssssssssss",
                },
            },
            new LevelRow
            {
                Scene = "Level08", ThroneX = 7, ThroneY = 1,
                Pieces = new[] { "bar", "square", "tee" },
                Goals = new Action<GameObject>[] { go => Goal<GoalBlockCount>(go, "Castle blocks", 12) },
                Mode = BlockManager.MoveMode.JOYSTICK, GroundKills = true,
                Effects = Banner,
                Ground = new[]
                {
                    "gggggggggggggggg",
                },
            },
        };

        /// <summary>
        /// Returning the component lets a caller set fields that only that goal type has, as
        /// Level05 does with m_piecePrefab and Construct does with its piece lists. The river, fill
        /// and crown goals pass 0 as target.
        /// </summary>
        private static T Goal<T>(GameObject go, string name, int target) where T : Goal
        {
            T goal = go.AddComponent<T>();
            goal.m_name = new LocalizedString(name);
            goal.m_target = target;
            return goal;
        }

        /// <summary>A window set straight on top of a gate, both upright.</summary>
        private static void Construct(GameObject go)
        {
            // The three lists line up by index: entry 0 is the gate at offset (0, 0) with rotation
            // 0, and entry 1 is the window at (0, 1), one cell higher, also with rotation 0.
            GoalMatchConstruct goal = Goal<GoalMatchConstruct>(go, "Gate and window", 1);
            goal.m_score = 100;
            goal.m_piecePrefabs = new System.Collections.Generic.List<BlockPiece> { LevelPrefabs.Piece("gate"), LevelPrefabs.Piece("window") };
            goal.m_pieceOffsets = new System.Collections.Generic.List<Vector2> { new Vector2(0f, 0f), new Vector2(0f, 1f) };
            goal.m_pieceRotations = new System.Collections.Generic.List<int> { 0, 0 };
        }

        /// <summary>
        /// The first number goes to m_amount and the second to m_failBoostAmount: Level02's
        /// FailTimer gets 60 and 30, and Level03's FailPieceCount gets 3 and 2. Unlike Goal, it
        /// returns nothing.
        /// </summary>
        private static void Fail<T>(GameObject go, int amount, int boostAmount) where T : FailBase
        {
            T fail = go.AddComponent<T>();
            fail.m_amount = amount;
            fail.m_failBoostAmount = boostAmount;
        }

        /// <summary>Ripples that rise from the river now and then and bob on it.</summary>
        private static void Ripples(Transform level)
        {
            // Makes one RippleSpawner child of the level at local (-16, -290, 0); the lambda sets
            // up the object that SceneKit.Build makes.
            SceneKit.Build("RippleSpawner", level, go =>
            {
                go.transform.localPosition = new Vector3(-16f, -290f, 0f);
                ObjectSpawner spawner = go.AddComponent<ObjectSpawner>();
                // SceneKit.Prefab takes a path and a factory that builds the ripple object in
                // code.
                spawner.m_objToSpawn = SceneKit.Prefab("Level/Effects/Ripple", () =>
                {
                    GameObject ripple = new GameObject("Ripple");
                    ripple.AddComponent<UISprite>().spriteName = "ripple";
                    ripple.AddComponent<JALVANEXResetable>();
                    // About the point it was spawned at, before the spawner takes it as a child.
                    Bob(ripple, 4f).m_space = Space.World;
                    return ripple;
                });
                // A ripple's bob lasts 4, the same as this spawn interval.
                spawner.m_spawnEvery = 4f;
                spawner.m_numToSpawn = 3;
                spawner.m_bAttachToThis = true;
            });
        }

        /// <summary>A banner over the castle ground that flutters.</summary>
        private static void Banner(Transform level)
        {
            // Unlike a ripple, it keeps Bob's Space.Self and bobs for 1000 rather than 4.
            SceneKit.Build("Banner", level, go =>
            {
                go.transform.localPosition = new Vector3(-400f, 0f, 0f);
                go.AddComponent<UISprite>().spriteName = "banner";
                Bob(go, 1000f);
            });
        }

        /// <summary>
        /// Moves only on y, with amplitude 6 and frequency 0.5 there and zero on x and z. Returns
        /// the component so that callers such as Ripples can change it.
        /// </summary>
        private static ShakeObject Bob(GameObject go, float duration)
        {
            ShakeObject shake = go.AddComponent<ShakeObject>();
            shake.m_space = Space.Self;
            shake.m_amplitude = new Vector3(0f, 6f, 0f);
            shake.m_frequency = new Vector3(0f, 0.5f, 0f);
            shake.m_duration = duration;
            return shake;
        }
    }
}
