/*
 * Builds the prefabs of a level in code, each through SceneKit.Prefab under a path in Level/. A
 * piece comes from its entry in Shapes: it picks a material, gets the block prefab of that
 * material and places it at each listed cell. That block takes the block type of the same name,
 * which sets its weight, support limit and sounds. Boost pieces also carry a boost type, and the
 * extender and random pieces get extra components. GameResources uses Piece, Marker and
 * BlockObject for its own prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// The prefabs a level scene points at: block types with their sounds and weights, landscape
    /// and piece blocks, the pieces (plain and special), the throne, the height line and the goal
    /// markers. Each is built once, as an asset, with the components and fields the scripts read.
    /// </summary>
    public static class LevelPrefabs
    {
        /// <summary>The side of a grid cell, in the play panel's units (pixels).</summary>
        public const float BlockSize = 32f;

        /// <summary>The names of the special pieces, each its own overlay sprite.</summary>
        public static readonly string[] SpecialNames = { "gate", "window", "torch", "arch", "flag", "gargoyle" };

        /// <summary>
        /// The path is Level/Types/&lt;name&gt;, and BuildType is its builder.
        /// </summary>
        public static BlockType Type(string name)
        {
            return SceneKit.Prefab("Level/Types/" + name, () => BuildType(name)).GetComponent<BlockType>();
        }

        /// <summary>
        /// Every type gets the same grab, rotate, shatter, crack and place sounds; only the switch
        /// below tells types apart.
        /// </summary>
        private static GameObject BuildType(string name)
        {
            GameObject go = new GameObject(name);
            BlockType type = go.AddComponent<BlockType>();
            type.m_grabSFX = SceneKit.Sfx("Grab");
            type.m_rotateSFX = SceneKit.Sfx("Rotate");
            type.m_shatterSFX = SceneKit.Sfx("Shatter");
            // Only a few crack sounds play at a time.
            type.m_crackSFX = SceneKit.Prefab("Sfx/CappedCrack", () =>
            {
                GameObject crack = new GameObject("Crack");
                crack.AddComponent<AudioSource>().clip = SceneKit.Clip("Crack");
                // Each crack object destroys itself after one second and counts toward the CRACKS
                // cap group.
                crack.AddComponent<SelfDestruct>().m_deathTime = 1f;
                crack.AddComponent<SFXCountCap>().m_capGroup = SFXCountCap.eCapGroups.CRACKS;
                return crack;
            });
            type.m_placeSFX = SceneKit.Sfx("Place");
            // Ground and water set no weight, only a support limit of 1000. Any name not listed
            // becomes stone with weight 1 and a limit of 8, except throne, whose limit is 100.
            switch (name)
            {
                case "ground":
                    type.m_type = BlockType.eBlockType.GROUND;
                    type.m_supportMaxWeight = 1000f;
                    break;
                case "water":
                    type.m_type = BlockType.eBlockType.WATER;
                    type.m_supportMaxWeight = 1000f;
                    // Only water gets DestroyPieceEntered, with a splash sound.
                    go.AddComponent<DestroyPieceEntered>().m_splashFX = SceneKit.Sfx("Splash");
                    break;
                case "support":
                    type.m_type = BlockType.eBlockType.SUPPORT;
                    type.m_weight = 1f;
                    type.m_supportMaxWeight = 12f;
                    // Support bears 12, against 4 for wood and 8 for stone, and its
                    // ReduceNeighborWeight has an amount of 1.
                    go.AddComponent<ReduceNeighborWeight>().amount = 1f;
                    break;
                case "wood":
                    type.m_type = BlockType.eBlockType.WOOD;
                    type.m_weight = 1f;
                    type.m_supportMaxWeight = 4f;
                    break;
                default:
                    type.m_type = BlockType.eBlockType.STONE;
                    type.m_weight = 1f;
                    type.m_supportMaxWeight = name == "throne" ? 100f : 8f;
                    break;
            }
            return go;
        }

        public static Block Block(string name, string type)
        {
            // The path holds only the block's name, so a second call with the same name but
            // another type asks for the same path. The sprite is block_<name>, for example
            // block_stone.
            return SceneKit.Prefab("Level/Blocks/" + name, () => BlockObject<Block>(name, type, "block_" + name).gameObject).GetComponent<Block>();
        }

        /// <summary>
        /// A block: its sprite, the castle outline that shows it belongs to the castle, the crack
        /// sprite, and the kill trigger its debris shatters with.
        /// </summary>
        public static T BlockObject<T>(string name, string type, string sprite) where T : Block
        {
            // Each call builds a fresh object without going through SceneKit.Prefab. Block and the
            // scaffold block wrap it in a prefab path.
            GameObject go = new GameObject(name);
            T block = go.AddComponent<T>();
            block.m_type = Type(type);
            block.m_sprite = SceneKit.Sprite("Sprite", go.transform, sprite);
            block.m_castlePartSprite = SceneKit.Sprite("Outline", go.transform, "fxt_outline");
            block.m_brokenSprite = SceneKit.Sprite("Cracks", go.transform, "cracks_1");
            // The crack sprite starts hidden and shows cracks_1, the first of the two crack sprite
            // names.
            block.m_brokenSprite.enabled = false;
            block.m_brokenSpriteNames = new[] { "cracks_1", "cracks_2" };
            block.m_allowConnection = new bool[0];
            block.m_allowedConnectionTypes = new BlockType.eBlockType[0];
            GameObject kill = SceneKit.Obj("KillTrigger", go.transform);
            // global:: is needed here because, inside this class, Block alone names the Block
            // method, not the Block type.
            kill.layer = global::Block.kKillTriggerLayer;
            block.m_killCollider = kill.AddComponent<BoxCollider>();
            block.m_killCollider.isTrigger = true;
            block.m_killCollider.enabled = false;
            kill.AddComponent<KillPlaneChecker>();
            return block;
        }

        public static BlockPiece Piece(string name)
        {
            // The path is Level/Pieces/<name>. A name that is not a key of Shapes throws
            // KeyNotFoundException when its piece is built.
            return SceneKit.Prefab("Level/Pieces/" + name, () => BuildPiece(name)).GetComponent<BlockPiece>();
        }

        /// <summary>The cells of each piece, x y pairs, and its score.</summary>
        private static readonly Dictionary<string, int[]> Shapes = new Dictionary<string, int[]>
        {
            { "bar", new[] { 0, 0, 0, 1, 0, 2 } },
            { "square", new[] { 0, 0, 1, 0, 0, 1, 1, 1 } },
            { "ell", new[] { 0, 0, 1, 0, 0, 1, 0, 2 } },
            { "tee", new[] { 0, 0, 1, 0, 2, 0, 1, 1 } },
            { "plank", new[] { 0, 0, 1, 0, 2, 0, 3, 0 } },
            { "gate", new[] { 0, 0, 0, 1 } },
            { "window", new[] { 0, 0 } },
            { "torch", new[] { 0, 0 } },
            { "arch", new[] { 0, 0, 2, 0, 0, 1, 1, 1, 2, 1 } },
            { "flag", new[] { 0, 0 } },
            { "gargoyle", new[] { 0, 0 } },
            { "throne", new[] { 0, 0, 1, 0, 0, 1, 1, 1 } },
            { "ghost", new[] { 0, 0, 1, 0 } },
            { "extender", new[] { 0, 0 } },
            { "support", new[] { 0, 0, 0, 1 } },
            { "random", new[] { 0, 0 } },
        };

        /// <summary>The boost each boost piece carries.</summary>
        private static readonly Dictionary<string, BoostContext.eBoostType> Boosts = new Dictionary<string, BoostContext.eBoostType>
        {
            { "ghost", BoostContext.eBoostType.BLOCK_GHOST },
            { "extender", BoostContext.eBoostType.BLOCK_EXTENDER },
            { "support", BoostContext.eBoostType.BLOCK_SUPPORT },
            { "random", BoostContext.eBoostType.BLOCK_RANDOM },
        };

        /// <summary>
        /// UIWidget goes on the root first. The component is chosen in this order: throne gets
        /// ThronePiece, ghost gets GhostPiece, a special name gets SpecialPiece, and anything else
        /// gets a plain BlockPiece.
        /// </summary>
        private static GameObject BuildPiece(string name)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<UIWidget>();
            bool special = System.Array.IndexOf(SpecialNames, name) >= 0;
            BlockPiece piece = name == "throne" ? go.AddComponent<ThronePiece>() : name == "ghost" ? go.AddComponent<GhostPiece>()
                : special ? go.AddComponent<SpecialPiece>() : go.AddComponent<BlockPiece>();
            // Plank is wood, throne and support use their own names, and every other piece is
            // stone. The result is both the block's name and its type, so the support piece's
            // blocks get the support type.
            string material = name == "plank" ? "wood" : name == "throne" || name == "support" ? name : "stone";
            Block block = Block(material, material);
            // cells holds x, y pairs, so a piece has half as many blocks as numbers. Tee's eight
            // numbers give four blocks, at (0,0), (1,0), (2,0) and (1,1), all using the same block
            // prefab.
            int[] cells = Shapes[name];
            piece.m_blocks = new BlockPiece.BlockInfo[cells.Length / 2];
            for (int i = 0; i < piece.m_blocks.Length; i++)
            {
                piece.m_blocks[i] = new BlockPiece.BlockInfo { m_block = block, m_x = cells[2 * i], m_y = cells[2 * i + 1] };
            }
            piece.m_defaultBlock = block;
            piece.m_pieceSpriteName = name;
            piece.m_blockName = new LocalizedString(name);
            piece.m_blockDesc = new LocalizedString("A " + name + " block for your castle");
            // The throne scores 0 and each special piece 50 whatever its size. Other pieces score
            // 10 per block, so plank's four blocks give 40 and bar's three give 30.
            piece.m_score = name == "throne" ? 0 : special ? 50 : 10 * piece.m_blocks.Length;
            if (special)
            {
                ((SpecialPiece)piece).m_specialSprite = SceneKit.Sprite("Special", go.transform, name);
            }
            // Only ghost, extender, support and random carry a boost type.
            if (Boosts.ContainsKey(name))
            {
                piece.m_connectedBoost = Boosts[name];
            }
            if (name == "extender")
            {
                // The extender grows with stone blocks.
                go.AddComponent<Extender>().m_blockExtend = Block("stone", "stone");
            }
            if (name == "random")
            {
                // The random piece's roulette lives on a child object named Roulette, with a
                // switch delay of 1.
                SceneKit.Obj("Roulette", go.transform).AddComponent<RandomBlockRoulette>().m_switchDelay = 1f;
            }
            return go;
        }

        public static ThronePiece Throne()
        {
            // The cast holds because BuildPiece adds a ThronePiece for the throne name.
            return (ThronePiece)Piece("throne");
        }

        /// <summary>A plain marker: an object with a sprite, as the height line and goal cells are.</summary>
        public static GameObject Marker(string name)
        {
            // The marker's sprite name is its own name, so Marker("GoalMet") shows the GoalMet
            // sprite, and the path is Level/Markers/<name>.
            return SceneKit.Prefab("Level/Markers/" + name, () =>
            {
                GameObject go = new GameObject(name);
                go.AddComponent<UISprite>().spriteName = name;
                return go;
            });
        }
    }
}
