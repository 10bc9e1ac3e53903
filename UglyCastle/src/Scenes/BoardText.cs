/*
 * Prints the running level for the command console. It shows a header with the cell-to-screen
 * mapping, the grid rows as two-character cells, one line per loose piece with where to touch it,
 * and a HUD summary. The header and the piece lines use the same Touch conversion, so the printed
 * coordinates can be fed back to the down, move and up commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// What `screen` prints while a level runs: the grid as rows of characters, the pieces that
    /// are falling, held or on offer with the screen point to touch them at, and the HUD's values.
    /// </summary>
    public static class BoardText
    {
        public static void Print()
        {
            // Nothing is printed outside a level, that is, when either manager is missing.
            if (!BlockManager.Exists() || !InGameViewModel.Exists())
            {
                return;
            }
            BlockManager bm = BlockManager.Instance;
            // The mapping is read from cell (0, 0). If that cell is at screen (100, 900) and the
            // block size is 40, cell (2, 3) is at (180, 780). The y term is subtracted because
            // screen rows count downward.
            Console.WriteLine("Board (" + bm.m_state + (JALVANEX.Global.Time.IsPaused() ? ", paused" : "") + "): cell (x, y) is touched at screen ("
                + ScreenText.Format(Touch(bm, bm.GetLocalGridPos(0, 0)).x) + " + " + ScreenText.Format(bm.m_blockSize) + "x, "
                + ScreenText.Format(Touch(bm, bm.GetLocalGridPos(0, 0)).y) + " - " + ScreenText.Format(bm.m_blockSize) + "y)");
            foreach (string line in Rows(bm))
            {
                Console.WriteLine(line);
            }
            Console.WriteLine("  ## ground, ~~ water, TT throne, [] placed stone, ++ cell to fill, <> crown to reach; a piece's block is"
                + " its letter and c castle, l locked, ! cracked, v falling, h held, x crumbling");
            // Locked pieces, crumbling pieces and pieces with no block array get no line of their
            // own.
            foreach (BlockPiece p in UnityEngine.Object.FindObjectsOfType<BlockPiece>().Where(p => !p.IsLocked && !p.IsCrumbling && p.m_blocks != null))
            {
                // A piece counts as on offer when it is not held and is idle or undelivered;
                // otherwise it is listed as falling.
                bool offered = p != bm.GrabbedPiece && (p.State == BlockPiece.eBlockState.IDLE || p.State == BlockPiece.eBlockState.UNDELIVERED);
                // A falling or held piece is grabbed by its centre, a piece on offer by its position.
                Vector3 at = offered ? p.transform.localPosition : p.AdjLocalPosition;
                int x, y;
                bm.ClampToGrid(at, out x, out y);
                Vector2 touch = Touch(bm, at);
                // The rotation is the z angle rounded to whole degrees, and the touch point is
                // rounded to whole pixels.
                Console.WriteLine("  " + Letter(p) + " " + p.BlockStringID + (p == bm.GrabbedPiece ? " held" : offered ? " on offer" : " falling")
                    + " at cell (" + x + ", " + y + "), turned " + Mathf.RoundToInt(p.transform.localRotation.eulerAngles.z)
                    + ", touch at (" + ScreenText.Format(Mathf.Round(touch.x)) + ", " + ScreenText.Format(Mathf.Round(touch.y)) + ")");
            }
            Console.WriteLine("  " + Hud(bm));
        }

        /// <summary>The rows of the grid, top first, with the row number in front and the columns under them.</summary>
        private static IEnumerable<string> Rows(BlockManager bm)
        {
            // Rows go from the top down, so the printout reads like the screen. Each row is
            // prefixed by its number padded to four characters.
            for (int y = bm.GridSizeY - 1; y >= 0; y--)
            {
                StringBuilder line = new StringBuilder(y.ToString().PadLeft(4) + " ");
                for (int x = 0; x < bm.m_gridSizeX; x++)
                {
                    line.Append(Cell(bm, x, y));
                }
                yield return line.ToString();
            }
            StringBuilder columns = new StringBuilder("     ");
            for (int x = 0; x < bm.m_gridSizeX; x++)
            {
                // Column labels repeat 0 to 9 and take two characters each, so they sit under the
                // two-character cells.
                columns.Append((x % 10).ToString().PadRight(2));
            }
            yield return columns.ToString();
        }

        private static string Cell(BlockManager bm, int x, int y)
        {
            Block b = bm.GetBlockAt(x, y);
            if (b == null)
            {
                // The ground array is indexed row by row, so in a 10-wide grid cell (3, 2) is
                // entry 23. An index past the end of the array counts as no landscape.
                int index = x + y * bm.m_gridSizeX;
                BlockManager.eLandscapeBlockTypes land = index < bm.m_groundBlocks.Length ? bm.m_groundBlocks[index] : BlockManager.eLandscapeBlockTypes.NONE;
                return land == BlockManager.eLandscapeBlockTypes.GOALFILL ? "++" : land == BlockManager.eLandscapeBlockTypes.GOALDEST ? "<>" : ". ";
            }
            BlockPiece p = b.m_owningPiece;
            if (p == null)
            {
                // A block with no owning piece is landscape, either water or ground.
                return b.m_type.m_type == BlockType.eBlockType.WATER ? "~~" : "##";
            }
            if (p is ThronePiece)
            {
                return "TT";
            }
            if (p.m_blocks == null)
            {
                return "[]";
            }
            // The first matching state wins, in this order: held, crumbling, not locked (falling),
            // cracked, castle part, and otherwise locked.
            char state = p == bm.GrabbedPiece ? 'h'
                : p.IsCrumbling ? 'x'
                : !p.IsLocked ? 'v'
                : b.m_gridInfo.IsCracked ? '!'
                : b.IsCastlePart ? 'c' : 'l';
            return Letter(p).ToString() + state;
        }

        /// <summary>A piece's letter: the first of its name, but O for a torch and Y for a gargoyle.</summary>
        private static char Letter(BlockPiece p)
        {
            string id = p.m_pieceSpriteName;
            // An empty sprite name gives '?'.
            return id == "torch" ? 'O' : id == "gargoyle" ? 'Y' : id.Length > 0 ? char.ToUpperInvariant(id[0]) : '?';
        }

        /// <summary>Where a point of the play panel is on the screen, counted from the top left as the touch commands count.</summary>
        private static Vector2 Touch(BlockManager bm, Vector3 local)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(bm.Block2WorldCoordinates(local));
            // WorldToScreenPoint counts y up from the bottom, so the value is flipped against the
            // screen height. A point at y 100 on a screen 1280 high prints as 1180.
            return new Vector2(screen.x, Screen.height - screen.y);
        }

        private static string Hud(BlockManager bm)
        {
            InGameContext hud = InGameViewModel.Instance.Context;
            LevelContext level = hud.LevelsInfo.LevelCollection.SelectedItem;
            StringBuilder text = new StringBuilder("HUD: score " + hud.ScoreInfo.Score + " (shown " + hud.ScoreInfo.DisplayScore + ")");
            // The selected level can be null, and then its stars and best score are left out.
            if (level != null)
            {
                text.Append(", stars " + level.CalcStars(hud.ScoreInfo.Score) + " (at " + level.Star1 + "/" + level.Star2 + "/" + level.Star3 + "), best "
                    + level.P_Score + " with " + level.P_NumStars + " stars");
            }
            Goal[] goals = UnityEngine.Object.FindObjectsOfType<Goal>();
            // Every Goal component in the scene is counted, whether it is met or not.
            text.Append("; goals met " + goals.Count(g => g.IsComplete) + " of " + goals.Length + ":");
            foreach (Goal g in goals)
            {
                text.Append(" " + g.GoalType + " " + g.m_context.CurrentVal + "/" + g.m_context.TargetVal + (g.IsComplete ? " met" : ""));
            }
            // Only the counter of the level's fail-condition type is printed; any other type adds
            // nothing.
            if (bm.FailCond is FailTimer)
            {
                text.Append("; time left " + Mathf.CeilToInt(hud.Timer) + " s");
            }
            else if (bm.FailCond is FailPieceCount)
            {
                text.Append("; pieces to lose " + hud.PieceCount);
            }
            else if (bm.FailCond is FailBrokenBlocks)
            {
                text.Append("; blocks to break " + hud.BrokenBlockCount);
            }
            return text.ToString();
        }
    }
}
