using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// The level scenes named in the levels CSV, built from one table. The board is 16 columns of
    /// 17 rows of 32-pixel cells; the camera shows the level's root one pixel to a unit, so cell
    /// (x, y) is at screen point (360 + 32x, 680 - 32y) counted from the top left of a 1200x720
    /// screen, the height line is at row 17 and pieces on offer wait above it.
    /// </summary>
    public static class LevelScenes
    {
        public const int Columns = 16;
        public const float LeftX = -256f;
        public const float BottomY = -336f;

        public static void Register()
        {
            foreach (LevelRow row in LevelTable.Rows)
            {
                Application.RegisterLevel(row.Scene, () => Build(row));
            }
            if (!ScreenText.Sections.Contains(BoardText.Print))
            {
                ScreenText.Sections.Add(BoardText.Print);
            }
        }

        /// <summary>
        /// The objects in the order the scripts need them: the board's frame and the block manager
        /// first (its Awake loads the HUD and readies the reset), then the goals and the fail
        /// condition (they register with it before its Start), then the delivery and the input.
        /// </summary>
        public static void Build(LevelRow row)
        {
            // The input poller turns this frame's touches into mouse buttons before the inputs
            // that read them update (the project's script execution order): it is made first.
            AutoCreatedSingleton<InputPoller>.CreateInstance();
            GameObject root = SceneKit.Obj("Level", null);
            GameObject eye = SceneKit.Obj("LevelCamera", root.transform);
            // At the board's depth, as a UI root's camera is: touches are turned into board
            // points at the board's depth measured from the camera.
            eye.tag = "MainCamera";
            Camera camera = eye.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = Screen.height / 2f;
            camera.depth = -1f;
            eye.AddComponent<UICamera>();
            SceneKit.Obj("Background", root.transform).AddComponent<UITexture>().transform.localPosition = new Vector3(0f, 0f, 50f);
            UIPanel panel = SceneKit.Obj("PlayPanel", root.transform).AddComponent<UIPanel>();
            Transform topLeft = Point("TopLeft", panel.transform, LeftX, BottomY + 17 * LevelPrefabs.BlockSize);
            Transform bottomRight = Point("BottomRight", panel.transform, LeftX + Columns * LevelPrefabs.BlockSize, BottomY);
            Transform dropPoint = Point("DropPoint", panel.transform, LeftX + 8.5f * LevelPrefabs.BlockSize, BottomY + 18.5f * LevelPrefabs.BlockSize);
            GameObject killPlane = SceneKit.Obj("KillPlane", panel.transform);
            killPlane.transform.localPosition = new Vector3(0f, BottomY - 20f, 0f);
            killPlane.layer = Block.kKillTriggerLayer;
            BoxCollider kill = killPlane.AddComponent<BoxCollider>();
            kill.size = new Vector3(2000f, 20f, 1000f);
            kill.isTrigger = true;

            SceneKit.Build("BlockManager", root.transform, go =>
            {
                BlockManager bm = go.AddComponent<BlockManager>();
                bm.m_blockSize = LevelPrefabs.BlockSize;
                bm.m_playPanel = panel;
                bm.m_topLeft = topLeft;
                bm.m_bottomRight = bottomRight;
                bm.m_dropPoint = dropPoint;
                bm.m_bgTexture = root.transform.Find("Background").GetComponent<UITexture>();
                bm.m_mode = row.Mode;
                bm.m_bGroundKills = row.GroundKills;
                bm.m_isAcademyLevel = row.Academy;
                bm.m_gridSizeX = Columns;
                bm.m_groundBlocks = Landscape(row.Ground);
                bm.m_hiddenBlock = LevelPrefabs.Block("ground", "ground");
                bm.m_waterBlock = LevelPrefabs.Block("water", "water");
                bm.m_preplacedBlock = LevelPrefabs.Block("preplaced", "stone");
                bm.m_thronePrefab = LevelPrefabs.Throne();
                bm.m_throneGridXY = new Vector2(row.ThroneX, row.ThroneY);
                bm.m_pieces = row.Pieces.Select(LevelPrefabs.Piece).ToArray();
                bm.m_specialPieces = row.Specials.Select(LevelPrefabs.Piece).ToArray();
                bm.m_requiredPieces = new List<BlockPiece>();
                bm.m_requiredPieceRotations = new List<int> { 0, 0 };
                // One gap for each block boost the level popup offers, shorter as more are chosen.
                bm.m_boostPieceEvery = new[] { 13, 10, 7, 4 };
                bm.m_groundVFX = new GameObject[0];
                bm.m_groundSFX = new GameObject[0];
                bm.m_heightLinePrefab = LevelPrefabs.Marker("HeightLine");
                bm.m_goalDestPrefab = LevelPrefabs.Marker("Crown");
                bm.m_goalFillInsidePrefab = LevelPrefabs.Marker("FillCell");
                bm.m_goalFillBorderPrefab = LevelPrefabs.Marker("FillBorder");
                bm.m_sfxWin = SceneKit.Sfx("Win");
                bm.m_sfxLose = SceneKit.Sfx("Lose");
            });

            List<Goal> goals = new List<Goal>();
            for (int i = 0; i < row.Goals.Length; i++)
            {
                int index = i;
                goals.Add(SceneKit.Build("Goal" + i, root.transform, go => row.Goals[index](go)).GetComponent<Goal>());
            }
            if (row.Fail != null)
            {
                SceneKit.Build("FailCondition", root.transform, row.Fail);
            }
            HudLevelPanels.ShowGoals(goals);

            Delivery(row.Delivery, root.transform, panel.transform);
            Input(row.Mode, root.transform);
            if (row.Effects != null)
            {
                row.Effects(root.transform);
            }
            BoostScenes.AddToLevel(row, root.transform);
        }

        private static Transform Point(string name, Transform parent, float x, float y)
        {
            Transform t = SceneKit.Obj(name, parent).transform;
            t.localPosition = new Vector3(x, y, 0f);
            return t;
        }

        /// <summary>The landscape rows, row 0 first, one stride of Columns cells to a row.</summary>
        private static BlockManager.eLandscapeBlockTypes[] Landscape(string[] picture)
        {
            var cells = new BlockManager.eLandscapeBlockTypes[Columns * picture.Length];
            for (int y = 0; y < picture.Length; y++)
            {
                string line = picture[picture.Length - 1 - y];
                for (int x = 0; x < Columns && x < line.Length; x++)
                {
                    cells[x + y * Columns] = LevelTable.Cell(line[x]);
                }
            }
            return cells;
        }

        /// <summary>The delivery style, with the places its pieces wait at (in the play panel, over the height line).</summary>
        private static void Delivery(System.Type style, Transform root, Transform panel)
        {
            SceneKit.Build("Delivery", root, go =>
            {
                BlockDeliveryBase delivery = (BlockDeliveryBase)go.AddComponent(style);
                BlockXChoice choice = delivery as BlockXChoice;
                if (choice != null)
                {
                    choice.m_centerLoc = Point("ChoiceCenter", panel, 0f, 0f);
                    choice.m_blockSpacing = 5;
                }
                BlockAssemlyLine line = delivery as BlockAssemlyLine;
                if (line != null)
                {
                    line.m_spawnPoint = Point("LineStart", panel, 0f, 0f);
                    line.m_stopPoint = Point("LineEnd", panel, 0f, 0f);
                    line.m_floatSpeed = 40f;
                    line.m_blockSpacing = 4;
                    line.m_blockMinSpacing = 3;
                }
                BlockSushiBoat boat = delivery as BlockSushiBoat;
                if (boat != null)
                {
                    boat.m_startLoc = Point("BoatStart", panel, LeftX + 2f * LevelPrefabs.BlockSize, 0f);
                    boat.m_floatSpeed = 30f;
                    boat.m_blockSpacing = 4;
                    boat.m_numBlocksRotating = 4;
                }
            });
        }

        /// <summary>
        /// Drag: touches that land on no button fall through to the drag input. Slide: a held
        /// touch steers the falling piece. Stick: an on-screen stick under the board steers it,
        /// a tap on the stick turns it.
        /// </summary>
        private static void Input(BlockManager.MoveMode mode, Transform root)
        {
            switch (mode)
            {
                case BlockManager.MoveMode.DRAG:
                    SceneKit.Build("DragInput", root, go => go.AddComponent<Input_DragPiece>().m_touchRadius = 1.5f * LevelPrefabs.BlockSize);
                    break;
                case BlockManager.MoveMode.SLIDE:
                    SceneKit.Build("SlideInput", root, go => go.AddComponent<Input_Slide>());
                    break;
                default:
                    SceneKit.Build("Stick", root, go =>
                    {
                        go.transform.localPosition = new Vector3(450f, -250f, 0f);
                        SceneKit.Collider(go, 160f, 160f);
                        go.AddComponent<UIJoystick>();
                        go.AddComponent<Input_VirtualStick>();
                    });
                    break;
            }
        }
    }
}
