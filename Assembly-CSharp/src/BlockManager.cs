/*
 * Runs one level of a falling-block building game as a scene singleton. It builds a grid of
 * landscape blocks from a flat map, chooses and spawns pieces, and moves, rotates and locks the
 * piece the player holds. After each lock it recalculates every block's distance to ground and the
 * weight it carries, crumbles unsupported or cracked blocks, and finds the castle by flood-filling
 * from the throne. It then scores the move and checks the goals for a win. All queries read the
 * shared m_grid array, whose cells are filled by OnResetStart, SetPiece and SetSquare, and the
 * castle list that RecalcWeights rebuilds. Awake runs OnResetAwake and Start runs OnResetStart,
 * OnReset runs both again, and the throne is placed one frame after OnResetStart by a coroutine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#region BlockManager
[RequireComponent(typeof(JALVANEXResetable))]
public class BlockManager : MonoSingleton<BlockManager>, JALVANEXNotifyReset {
    #region Enums & Structs
    /// <summary>
    /// NORMAL is an alias with the same value as PLAYING, so the two names compare equal.
    /// </summary>
    public enum eState {
        PLAYING,
        WON,
        LOST,
        TUTORIAL,
        NORMAL = PLAYING
    }

    /// <summary>
    /// Only DRAG is tested here: GrabPiece sets a swapped-in random piece dropping in every mode
    /// except DRAG.
    /// </summary>
    public enum MoveMode {
        DRAG,
        SLIDE,
        JOYSTICK
    }

    /// <summary>
    /// Returned by SetupGrid. xDist and yDist are the grid's width and height in play-panel local
    /// units, already snapped to whole cells.
    /// </summary>
    public struct GridParams {
        public float xDist;
        public float yDist;
        public int gridSizeX;
        public int gridSizeY;
    }

    public class IncrBlockComparer: IComparer<Block> {
        public int Compare(Block a, Block b) {
            if (a.m_gridInfo.m_distToGround == b.m_gridInfo.m_distToGround) return 0;
            return (a.m_gridInfo.m_distToGround >= 0 && a.m_gridInfo.m_distToGround <= b.m_gridInfo.m_distToGround) ? -1 : 1;
        }
    }

    /// <summary>
    /// Chooses which neighbours PushNeighborForCastleGroup pushes during the three flood fills that
    /// use it.
    /// </summary>
    private enum CountLandscape {
        LANDSCAPE_ONLY,
        CASTLE_ONLY,
        LANDSCAPE_AND_SCORED_CASTLE
    }

    #endregion

    #region Variables

    #region Exposed Attributes
    /// <summary>
    /// Selects the apprentice music in OnResetAwake and background index -1 in Awake instead of the
    /// current level's background.
    /// </summary>
    public bool m_isAcademyLevel;

    /// <summary>
    /// Side of one grid cell in play-panel local units. Every conversion between grid and position
    /// multiplies or divides by it, and cell centres sit half a size in from the cell edge.
    /// </summary>
    public float m_blockSize = 30;

    /// <summary>
    /// Chance, checked on each random spawn that no required or boost piece claimed, of drawing
    /// from m_specialPieces. At 0.25 that is about one such spawn in four.
    /// </summary>
    public float m_ChanceOfSpecialPiece = 0.25f;
    /// <summary>
    /// Applies only while m_specialPieceBonus is set by ResumeFromFail: the chance that a special
    /// spawn is replaced by the prefab of an unfinished piece-count goal.
    /// </summary>
    public float m_ChanceOfRequiredBonusPiece = 0.30f;

    /// <summary>
    /// A non-empty set blocks moving, and m_preventRotating blocks rotating in the same way;
    /// CanMovePieces and CanRotatePieces are true only while the matching set is empty or null.
    /// </summary>
    public HashSet<TutorialBasic> m_preventMoving = new HashSet<TutorialBasic>();
    public HashSet<TutorialBasic> m_preventRotating = new HashSet<TutorialBasic>();
    /// <summary>
    /// Set by ResumeFromFail and cleared by OnResetAwake, so the bonus lasts until the next reset.
    /// </summary>
    private bool m_specialPieceBonus = false;

    /// <summary>
    /// Hooks for outside listeners. Each one is null-checked and called after its event: rotate,
    /// grab, release (with the released piece, possibly null), lock, destroy and spawn.
    /// </summary>
    public Action<BlockPiece> m_pieceRotatedCallback;
    public Action<BlockPiece> m_pieceGrabbedCallback;
    public Action<BlockPiece> m_pieceReleasedCallback;
    public Action<BlockPiece> m_pieceAddedCallback;
    public Action<BlockPiece> m_pieceDestroyedCallback;
    public Action<BlockPiece> m_pieceSpawnedCallback;

    /// <summary>
    /// Piece built by CreateCodeSpawnedPiece from the map's preplaced stones; it is null when the
    /// map has none.
    /// </summary>
    private BlockPiece m_preplacedBP;

    /// <summary>
    /// Static flag, true from Awake until OnDestroy of an instance.
    /// </summary>
    public static bool mExists = false;

    /// <summary>
    /// Indexed by the eLandscapeBlockTypes value of a ground cell: ROCK has value 4, so
    /// m_groundVFX[4] becomes its impact effect when the array has at least five entries.
    /// m_groundSFX is indexed the same way.
    /// </summary>
    public GameObject[] m_groundVFX;
    public GameObject[] m_groundSFX;

    public MoveMode m_mode = MoveMode.DRAG;

    /// <summary>
    /// When set, CheckSpace crumbles the whole piece as soon as one of its blocks is tested at row
    /// 0.
    /// </summary>
    public bool m_bGroundKills;

    /// <summary>
    /// Comma-separated indices into m_pieces, and m_specialSubList likewise for m_specialPieces;
    /// both are applied by ConstructLimitedSet in the editor only.
    /// </summary>
    public string m_blockSubList = string.Empty;
    public string m_specialSubList = string.Empty;

    /// <summary>
    /// Normal and special prefabs drawn by SpawnPiece, each entry with equal odds, so a prefab
    /// listed twice is picked twice as often.
    /// </summary>
    public BlockPiece[] m_pieces;
    public BlockPiece[] m_specialPieces;

    /// <summary>
    /// Instantiated once per reset by WaitOnePlaceThroneCheckGoals. Its BlockStringID is compared
    /// in SetPiece and ReCheckScore so the throne gets no place sounds, no grid write there and no
    /// score pass.
    /// </summary>
    public ThronePiece m_thronePrefab;
    private ThronePiece m_throneInst = null;

    /// <summary>
    /// Grid cell (column, row) of the throne. PlacePreplacedPiece centres it in that cell, and
    /// ShieldLocations rounds it to ints.
    /// </summary>
    public Vector2 m_throneGridXY = new Vector2( 10, 2 );

    /// <summary>
    /// Queue filled by AddGoal with one entry per unit of each goal's target. SpawnPiece hands them
    /// out in order through m_requiredPieceIndex.
    /// </summary>
    public List<BlockPiece> m_requiredPieces;
    /// <summary>
    /// Z rotation in degrees for the required piece at the same index; entries past the end of this
    /// list leave the piece unrotated.
    /// </summary>
    public List<int> m_requiredPieceRotations;

    /// <summary>
    /// ResetNextRequiredPiece sets the countdown to Every plus a random value in [-Slop, Slop].
    /// With 5 and 1, the next required piece comes after 4, 5 or 6 random spawns.
    /// </summary>
    public int m_requiredPieceEvery = 5;
    public int m_requiredPieceSlop = 1;
    /// <summary>
    /// Counts down once per random spawn; a required piece is due once it reaches 0 or below.
    /// </summary>
    private int m_nextRequiredPiece;
    private int m_requiredPieceIndex = 0;

    /// <summary>
    /// Added through AddBoostPiece and cleared in OnResetAwake. The count also selects the entry of
    /// m_boostPieceEvery.
    /// </summary>
    private List<BlockPiece> m_boostPieces = new List<BlockPiece>();
    /// <summary>
    /// Interval indexed by boost count minus one. With the defaults and slop 2, one boost comes
    /// every 11 to 15 spawns and three boosts every 5 to 9.
    /// </summary>
    public int[] m_boostPieceEvery = new int[] { 13, 10, 7 };
    public int m_boostPieceSlop = 2;
    /// <summary>
    /// Counts down once per random spawn; a boost piece is due once it reaches 0 or below and at
    /// least one boost is registered.
    /// </summary>
    private int m_nextBoostPiece;

    /// <summary>
    /// Prefabs for map cells: m_preplacedBlock for PREPLACEDSTONE and GOALFILL_PREPLACED,
    /// m_hiddenBlock for GRASS, SNOW, ROCK and MARSH, and m_waterBlock for WATER.
    /// </summary>
    public Block m_preplacedBlock;
    public Block m_hiddenBlock;
    public Block m_waterBlock;

    /// <summary>
    /// Per-cell map entry. NONE and GOALFILL cells get no block, GOALDEST cells become destinations
    /// of the destination goal, and THRONE cells are skipped because the throne piece is placed
    /// separately.
    /// </summary>
    public enum eLandscapeBlockTypes {
        NONE,
        GRASS,
        WATER,
        SNOW,
        ROCK,
        MARSH,
        PREPLACEDSTONE,
        THRONE,
        GOALDEST,
        GOALFILL,
        GOALFILL_PREPLACED,
    }

    /// <summary>
    /// Flat map read by OnResetStart at index x + y * width, with row 0 at the bottom. Width is
    /// m_gridSizeX as it stood before SetupGrid runs; cells past the array's end are treated as
    /// NONE.
    /// </summary>
    public eLandscapeBlockTypes[] m_groundBlocks;
    #endregion Exposed Attributes

    #region Members
    /// <summary>
    /// Indexed [column, row] with row 0 at the bottom; null means empty. It holds landscape blocks
    /// and piece blocks. A ScaffoldBlock can cover an earlier block, which ClearSquare puts back.
    /// </summary>
    private Block[,] m_grid;

    /// <summary>
    /// The one piece the player controls, or null. Release, lock (SetPiece) and destruction clear
    /// it.
    /// </summary>
    private BlockPiece m_grabbedPiece;

    // fields must all be set
    public UIPanel m_playPanel;
    /// <summary>
    /// World position at which every random spawn is instantiated.
    /// </summary>
    public Transform m_dropPoint;
    public Transform m_topLeft;	// min x and max y of play grid
    public Transform m_bottomRight;	// max x and min y of play grid

    public GameObject m_dropGroundFX;
    public GameObject m_dropOnPieceFX;

    public GameObject m_fanFareFX;

    public GameObject m_goalDestPrefab;
    public GameObject m_goalFillBorderPrefab;
    public GameObject m_goalFillInsidePrefab;

	// gotten from settings
    private float m_xDist;
    /// <summary>
    /// Together with m_xDist, the grid's snapped height and width in local units from SetupGrid;
    /// ClampToGrid divides by them to get a cell index.
    /// </summary>
    private float m_yDist;
    /// <summary>
    /// Serialized though hidden, so before the first SetupGrid it holds the saved value.
    /// OnResetStart uses that saved value as the map's row stride.
    /// </summary>
    [HideInInspector]
    public int m_gridSizeX;
    private int m_gridSizeY;

    /// <summary>
    /// Wraps the loaded background resource and is disposed in OnDestroy.
    /// </summary>
    private ResourceHolder m_backgroundHolder;
    public UITexture m_bgTexture;	// specific one for this level

    public GameObject m_heightLinePrefab;

    /// <summary>
    /// Moves to WON in ReCheckScore and back to PLAYING in OnResetAwake and ResumeFromFail.
    /// </summary>
    public eState m_state = eState.PLAYING;
    /// <summary>
    /// Keeps at most one score goal: AddGoal destroys every later one, and CreateScoreGoal makes
    /// one only while none exists.
    /// </summary>
    private bool m_addedScoreGoal;

    private List<Goal> m_goals = new List<Goal>();

    /// <summary>
    /// Read through FailCond; ReCheckScore checks whether it is a FailTimer for an achievement.
    /// </summary>
    private FailBase m_failCond;

    public GameObject m_sfxWin;
    public GameObject m_sfxLose;

    /// <summary>
    /// Filled by AddCracked. Entries that are no longer cracked are set to null by
    /// ForeachCrackedBlock and then compacted away.
    /// </summary>
    private List<Block> m_crackedBlocks = new List<Block>();

    private List<Block> m_liveBlocks = new List<Block>();	// non-owned & owned, alive blocks for weight calc
    private List<Block> m_liveNoGroundBlocks = new List<Block>();	// used for hole-punch

    private List<Block> m_liveBlocksLargestGroup = new List<Block>();	// for scoring, game won, jelly's path, and serialization

    /// <summary>
    /// Reset to 1 in every LateUpdate, so AccelerateDrop has to be called each frame to keep the
    /// faster drop.
    /// </summary>
    public float AccelerateDropFactor { get; private set; }
    
    public GameObject m_fireworkSFX;

	// possible pieces
    private List<BlockPiece> m_possiblePieces = null;

    /// <summary>
    /// Running average of unscaled frame time, used only for the debug FPS counter.
    /// </summary>
    private float m_avgDT = 0.0f;

    /// <summary>
    /// Raised only by ClearSquare with destroyed set; HandleCracked compares it before and after a
    /// pass.
    /// </summary>
    private int m_destroyedBlocks = 0;

    /// <summary>
    /// Cache for GetLandscapeBoundariesForTop, where -1 means not yet found. Once both are set they
    /// are only read.
    /// </summary>
    private int xLandscapeMin = -1;
    private int xLandscapeMax = -1;

    #endregion Members
    #endregion Variables

    #region Functions
    public bool CanMovePieces {
        get {
            return m_preventMoving == null || m_preventMoving.Count == 0;
        }
    }

    public bool CanRotatePieces {
        get {
            return m_preventRotating == null || m_preventRotating.Count == 0;
        }
    }

    public BlockPiece GrabbedPiece {
        get {
            return m_grabbedPiece;
        }
    }

    public int GridSizeY {
        get { return m_gridSizeY; }
    }

    /// <summary>
    /// Registers a goal and queues the pieces it needs. PIECE_COUNT queues its prefab target times.
    /// MATCH_CONSTRUCT queues its whole prefab list target times in order, so target 2 with prefabs
    /// [A, B] queues A, B, A, B.
    /// </summary>
    public void AddGoal( Goal g ) {
        if ( m_goals == null ) {
            m_goals = new List<Goal>();
        }

        if ( m_requiredPieces == null ) {
            m_requiredPieces = new List<BlockPiece>();
        }

        switch ( g.GoalType ) {
            case GoalContext.eGoalType.PIECE_COUNT: {
                    // Each unit of the target becomes one future required spawn.
                    for ( int i = 0; i < g.m_target; ++i ) {
                        m_requiredPieces.Add( ( g as GoalPieceCount ).m_piecePrefab );
                    }
                }
				break;
            case GoalContext.eGoalType.MATCH_CONSTRUCT: {
                    List<BlockPiece> prefabs = ( g as GoalMatchConstruct ).m_piecePrefabs;
                    for ( int i = 0; i < g.m_target; ++i ) {
                        for ( int ip = 0; ip < prefabs.Count; ++ip ) {
                            m_requiredPieces.Add( prefabs[ip] );
                        }
                    }
                }
				break;
            case GoalContext.eGoalType.SCORE: {
                    // Only the first score goal is stored; a duplicate is destroyed and never
                    // reaches m_goals.
                    if ( m_addedScoreGoal ) {
                        Destroy( g );
                        return;
                    }
                    m_addedScoreGoal = true;
                }
                break;
		}

        m_goals.Add( g );
    }

    /// <summary>
    /// Creates a GameObject carrying GoalScore only while no score goal has been registered;
    /// AddGoal is not called here.
    /// </summary>
    public void CreateScoreGoal() {
        if ( !m_addedScoreGoal ) {
            GameObject scoreG = new GameObject( "GoalScore" );
            scoreG.AddComponent<GoalScore>();
        }
    }

    /// <summary>
    /// Finds the columns whose top-row cell is empty or held by a piece: xMin is the first such
    /// column from the left, xMax the first from the right. For 20 columns where landscape fills
    /// the top cells of columns 0-2 and 17-19, the result is 3 and 16. CheckGridSquare uses the
    /// range to allow cells above the grid.
    /// </summary>
    public void GetLandscapeBoundariesForTop( out int xMin, out int xMax ) {
        if ( xLandscapeMax == -1 || xLandscapeMin == -1 ) {
            // find where to expect to drop pieces... top of grid for x places with landscape or with no "holes"
            // (no left side reference when searching inside since may have other stuff built on the top of the level...)
            for ( int x = 0; x < m_gridSizeX; ++x ) {
                // Only the top row (m_gridSizeY - 1) is examined. A landscape block there counts
                // as a border, and the scan stops at the first gap.
                Block b = m_grid[x, m_gridSizeY - 1];
                if ( b == null || b.m_owningPiece != null ) {
                    xLandscapeMin = x;
                    break;
                }
            }

            // Mirror scan from the right edge. If no column qualifies, both values stay -1 and the
            // scan runs again on the next call.
            for ( int x = m_gridSizeX - 1; x >= 0; --x ) {
                Block b = m_grid[x, m_gridSizeY - 1];
                if ( b == null || b.m_owningPiece != null ) {
                    xLandscapeMax = x;
                    break;
                }
            }
        }

        // On later calls the cached values are returned without scanning again.
        xMin = xLandscapeMin;
        xMax = xLandscapeMax;
    }
	
    /// <summary>
    /// Adding a boost also shortens later boost intervals, because the count indexes
    /// m_boostPieceEvery.
    /// </summary>
    public void AddBoostPiece( BlockPiece p ) {
        m_boostPieces.Add( p );
    }

    /// <summary>
    /// The setter logs an error when a condition is already set, but still replaces it with the new
    /// one.
    /// </summary>
    public FailBase FailCond {
        get {
            return m_failCond;
        }

        set {
            if ( m_failCond != null ) {
                Debug.LogError( "ERROR: More than one failCond?" );
            }
            m_failCond = value;
        }
    }

    // the edge of the play grid
    public float BottomY {
        // The three edges are play-panel local coordinates. The grid's top is not taken from
        // m_topLeft: SetupGrid fixes the height at 17 rows above BottomY.
        get { return m_bottomRight.localPosition.y; }
    }

    public float LeftX {
        get { return m_topLeft.localPosition.x; }
    }

    public float RightX {
        get { return m_bottomRight.localPosition.x; }
    }

    /// <summary>
    /// Converts a screen point into play-panel local space, the space every grid method works in.
    /// </summary>
    public Vector3 Screen2BlockCoordinates( Vector3 screenPos ) {
        // need to use z of play panel for it to be correct world position...
        screenPos.z = m_topLeft.position.z;
        // The z passed to ScreenToWorldPoint is the play area's world z, set on the line above, so
        // the unprojected point lands at the panel's depth.
        Vector3 blockPos = Camera.main.ScreenToWorldPoint( screenPos );
        return m_playPanel.cachedTransform.InverseTransformPoint( blockPos );
    }

    public Vector3 World2BlockCoordinates( Vector3 worldPos ) {
        return m_playPanel.cachedTransform.InverseTransformPoint( worldPos );
    }

    public Vector3 Block2WorldCoordinates( Vector3 blockPos ) {
        return m_playPanel.cachedTransform.TransformPoint( blockPos );
    }

    /// <summary>
    /// Every block goes into m_liveBlocks for weight passes. GROUND and WATER blocks are kept out
    /// of m_liveNoGroundBlocks, so GetRandomLiveBlock never returns them.
    /// </summary>
    public void AddBlock( Block b ) {
        m_liveBlocks.Add( b );
        switch ( b.m_type.m_type ) {
            case BlockType.eBlockType.GROUND:
            case BlockType.eBlockType.WATER:
                break;
            default:
                m_liveNoGroundBlocks.Add( b );
                break;
        }
    }

    /// <summary>
    /// Fallback lookup by object name; the first UITexture named "Background" wins, and when none
    /// exists it logs and returns null.
    /// </summary>
    public static UITexture FindBackground() {
        UITexture[] textures = FindObjectsOfType<UITexture>();
        for ( int i = 0; i < textures.Length; ++i ) {
            if ( textures[i].name == "Background" ) {
                return textures[i];
            }
        }
        Debug.LogError( "COULDN'T FIND BACKGROUND!" );
        return null;
    }

    /// <summary>
    /// Sets up the scene in play mode: game info and the HUD first, then in the editor only the
    /// piece-list overrides, then the level background, the per-reset state and the analytics start
    /// event. In edit mode only the base singleton setup and mExists run.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        mExists = true;

        if ( Application.isPlaying ) {
            UC_GameInfo.StaticInitialize();

            // we can go directly to Play Screen
            UC_GameInfo.LoadHUD();
            AutoCreatedSingleton<UIRootManager>.Instance.SetActiveUIRoot( UC_GameInfo.eUIRoots.HUD.ToString() );
            this.AccelerateDropFactor = 1f;

            AutoCreatedSingleton<JALVANEXLevelResetManager>.CreateInstance();
            if ( GetComponent<JALVANEXResetable>() == null ) {
                gameObject.AddComponent<JALVANEXResetable>();
            }

            // Piece subsets apply only in the editor, so m_blockSubList and m_specialSubList have
            // no effect in a built player.
            if ( Application.isEditor ) {
                //If we're loading any one individual level, -- i.e. if we're not loading from the production table,
                //  this will do nothing, since m_context will be null.
                SingletonResource<LevelsManager>.Instance.ConfirmLevelSelection();

                m_pieces = ConstructLimitedSet( m_pieces, m_blockSubList, false );
                m_specialPieces = ConstructLimitedSet( m_specialPieces, m_specialSubList, true );
            }

            // When no texture is assigned, an error is logged and the scene is searched for one
            // named "Background".
            if ( m_bgTexture == null ) {
                Debug.LogError( "LEVEL DOESN'T HAVE BACKGROUND TEXTURE SET: " + Application.loadedLevelName );
                m_bgTexture = FindBackground();
            }
            UnityEngine.Object bgResource = null;
            // Academy levels ask for background -1, and all others for the current level's
            // background.
            if ( m_isAcademyLevel ) {
                bgResource = SingletonResource<LevelsManager>.Instance.LoadBackground( -1 );
            } else {
                bgResource = SingletonResource<LevelsManager>.Instance.LoadBackground(
                    SingletonResource<LevelsManager>.Instance.GetContext().CurrentLevel );
            }
            if ( bgResource != null ) {
                // The resource is held so OnDestroy can dispose of it; if no texture was found,
                // the resource is still held but not shown.
                m_backgroundHolder = new ResourceHolder( bgResource );
                if ( m_bgTexture != null ) {
                    m_bgTexture.mainTexture = ( bgResource as Texture2D );
                    m_bgTexture.MarkAsChanged();
                }
            }

			// Same per-reset state that OnReset rebuilds later, so a first load and a reset begin
			// alike.
			OnResetAwake();

            AnalyticsSceneStart();
        }
    }

    /// <summary>
    /// An empty subset keeps the full array. A leading "-" gives an empty array. Otherwise the
    /// comma-separated indices pick entries in list order, and out-of-range or non-numeric ones are
    /// skipped. The listed pieces are kept, and "1,1" lists piece 1 twice, which doubles its odds.
    /// </summary>
    private BlockPiece[] ConstructLimitedSet( BlockPiece[] inPieces, string subSet, bool isSpecial ) {
        // The "-" test runs before the empty check, so "-" or "-3" empties the list even though
        // other text is otherwise parsed.
        if ( subSet.StartsWith( "-" ) ) {
            return new BlockPiece[] { };
        }

        // Only non-empty text is split. For "2,x,9" with five pieces only piece 2 is kept, while
        // "x" fails to parse and 9 is out of range.
        List<BlockPiece> keptPieces = new List<BlockPiece>();
        if ( subSet != string.Empty ) {
            Debug.LogWarning( "*** notice: you are overriding the block list(s) in this scene" );
            string[] subSetIndex = subSet.Split( new char[] { ',' } );
            for ( int i = 0; i < subSetIndex.Length; ++i ) {
                int result;
                if ( int.TryParse( subSetIndex[i], out result ) ) {
                    if ( result >= 0 && result < inPieces.Length ) {
                        keptPieces.Add( inPieces[result] );
                    }
                }
            }
        }

        // When no index survives, for example "7" with five pieces, the full input array is
        // returned rather than an empty one.
        if ( keptPieces.Count == 0 ) {
            return inPieces;
        }
        return keptPieces.ToArray();
    }

    /// <summary>
    /// Places a prefab centred in grid cell where and locks it in place as the throne. With where
    /// (10, 2) and a 30-unit cell it lands at (LeftX + 315, BottomY + 75). The prefab needs a
    /// ThronePiece component, because every step after the spawn goes through m_throneInst.
    /// </summary>
    private BlockPiece PlacePreplacedPiece( BlockPiece bp, Vector2 where ) {
        Vector3 newPos = new Vector3(
                        LeftX + ( where.x * m_blockSize + m_blockSize / 2 ),
                        BottomY + ( where.y * m_blockSize + m_blockSize / 2 ),
                        m_topLeft.localPosition.z );

        // Passing a specific prefab makes SpawnPiece skip the required and boost countdowns, but
        // the spawn callback still fires.
        GameObject obj = SpawnPiece( bp.gameObject );

        obj.transform.localPosition = newPos;
        // m_throneInst is set here and set again by the coroutine from the returned BlockPiece, so
        // both hold the same object.
        m_throneInst = obj.GetComponent<ThronePiece>();
        // Start is called by hand because Unity runs a new component's Start only before its first
        // Update, after the locking done below.
        m_throneInst.Start();
        m_throneInst.ActivatePiece();
        m_throneInst.IsDropping = false;
        m_throneInst.UpdateGridForAllBlocks();
        m_throneInst.LockPiece();

        return obj.GetComponent<BlockPiece>();
    }

    /// <summary>
    /// Marks the resetable as always existing, then sizes the grid through OnResetStart. Play mode
    /// goes on to create the input manager, a default BlockSimpleSpawn when no BlockDeliveryBase
    /// exists, the score goal and the height line.
    /// </summary>
    void Start() {
        JALVANEXResetable resetable = GetComponent<JALVANEXResetable>();
        if ( resetable == null ) {
            resetable = gameObject.AddComponent<JALVANEXResetable>();
        }
        // Set before OnResetStart, so the flag is already in place when the grid is first built.
        resetable.m_bAlwaysExists = true;
        OnResetStart();

        // In edit mode only the grid dimensions from OnResetStart are refreshed.
        if ( !Application.isPlaying ) return;

        AutoCreatedSingleton<InputManager>.CreateInstance();

        // A level that brings its own BlockDeliveryBase keeps it; otherwise the simple spawner is
        // added to this object.
        if ( !MonoSingleton<BlockDeliveryBase>.Exists() ) {
            gameObject.AddComponent<BlockSimpleSpawn>();
        }
        CreateScoreGoal();

        SpawnLine();
    }

    /// <summary>
    /// Clears the background before disposing its holder, so the texture no longer points at a
    /// released resource, and clears mExists.
    /// </summary>
    void OnDestroy() {
        mExists = false;
        if ( m_bgTexture != null ) {
            m_bgTexture.mainTexture = null;
        }
        if ( m_backgroundHolder != null ) {
            m_backgroundHolder.Dispose();
        }
        m_backgroundHolder = null;

        // case of back button or quit...
        AutoCreatedSingleton<InputManager>.StaticDestroy();
    }

    /// <summary>
    /// Width comes from the panel span divided by the cell size, truncated to whole cells. The
    /// height is fixed at 17 rows whatever the scene's top edge. Both distances are then rebuilt as
    /// exact multiples of the cell size.
    /// </summary>
    public GridParams SetupGrid() {
        // get grid for in scene display
        float size = m_blockSize;
        GridParams ret = new GridParams();
        ret.xDist = m_bottomRight.localPosition.x - LeftX;
        ret.yDist = (m_topLeft.localPosition.y) - BottomY;
        // Example: a span of 610 with 30-unit cells gives 20 columns and an xDist of 600, and the
        // row count gives a yDist of 510.
        ret.gridSizeX = (int) ( ret.xDist / size );
        ret.gridSizeY = 17;
        // set grid rect to same as play rect
        ret.xDist = (float) ret.gridSizeX * size;
        ret.yDist = (float) ret.gridSizeY * size;
        return ret;
    }

    /// <summary>
    /// Converts the screen centre to panel coordinates and reports its grid cell through the out
    /// values. The returned position is the unsnapped centre, because ClampToGrid's snapped result
    /// is discarded.
    /// </summary>
    public Vector3 GetGridMiddle( out int gridX, out int gridY ) {
        // find position
        Vector3 pos = Screen2BlockCoordinates( new Vector3( Screen.width / 2, Screen.height / 2, m_topLeft.transform.position.z ) );

        ClampToGrid( pos, out gridX, out gridY );
        return pos;
    }

    /// <summary>
    /// Centre of the castle's bounding box in grid units, which may be a half cell: columns 3 to 8
    /// give 5.5. The position returned is that point laid out as a cell centre. With no castle
    /// blocks it falls back to the screen middle.
    /// </summary>
    public Vector3 GetCastleMiddle( out float gridX, out float gridY ) {
        int minX = Int32.MaxValue, minY = Int32.MaxValue;
        int maxX = Int32.MinValue, maxY = Int32.MinValue;
        if ( m_liveBlocksLargestGroup.Count == 0 ) {
            int fallbackX, fallbackY;
            Vector3 fallbackV = GetGridMiddle( out fallbackX, out fallbackY );
            gridX = fallbackX;
            gridY = fallbackY;
            return fallbackV;
        }

        for ( int i = 0; i < m_liveBlocksLargestGroup.Count; ++i ) {
            Block b = m_liveBlocksLargestGroup[i];
            if ( b == null ) {
                continue;
            }
            int x = b.m_gridInfo.m_gridX;
            int y = b.m_gridInfo.m_gridY;

            minX = Mathf.Min( x, minX );
            minY = Mathf.Min( y, minY );
            maxX = Mathf.Max( x, maxX );
            maxY = Mathf.Max( y, maxY );
        }

        // Lerp at 0.5 is the midpoint of the extreme cells, not an average over the blocks.
        gridX = Mathf.Lerp( minX, maxX, 0.5f );
        gridY = Mathf.Lerp( minY, maxY, 0.5f );

        return GetLocalGridPos( gridX, gridY );
    }

    /// <summary>
    /// Continues a failed level and turns on the special-piece bonus until the next reset.
    /// </summary>
    public void ResumeFromFail() {
        m_state = eState.PLAYING;
        m_specialPieceBonus = true;
    }

    /// <summary>
    /// Reset entry point: the same two steps Awake and Start run on first load, in the same order.
    /// </summary>
    public void OnReset() {
        OnResetAwake();
        OnResetStart();
    }

    /// <summary>
    /// Restarts music, score, state and spawn counters for a fresh run. Boost pieces are cleared
    /// after the first boost countdown is set, because that first countdown does not depend on the
    /// boost count.
    /// </summary>
    public void OnResetAwake() {
        m_specialPieceBonus = false;
        if (m_isAcademyLevel) {
            SingletonResource<MusicControl>.Instance.ApprenticeMusic();
        } else {
            SingletonResource<MusicControl>.Instance.InGameMusic();
        }

        if (MonoSingleton<InGameViewModel>.Exists()) {
            MonoSingleton<InGameViewModel>.Instance.Context.ScoreInfo.Score = 0;
            MonoSingleton<InGameViewModel>.Instance.Context.ScoreInfo.DisplayScore = 0;
            MonoSingleton<InGameViewModel>.Instance.Context.ScoreInfo.IsScoring = false;
        }

        m_state = eState.PLAYING;
        m_destroyedBlocks = 0;
        m_requiredPieceIndex = 0;
        ResetNextRequiredPiece();
        // The first countdown is Slop plus a random value in [-Slop, Slop]; with slop 2 it is 0 to
        // 4 spawns.
        ResetNextBoostPiece( true );
        m_boostPieces.Clear();
        m_liveBlocksLargestGroup.Clear();
    }

    /// <summary>
    /// Clears boost activation and re-sizes the grid. In play mode it then destroys the old blocks,
    /// builds new landscape blocks from m_groundBlocks, feeds destination and fill cells to their
    /// goals, groups preplaced stones into one locked piece and starts the throne coroutine.
    /// </summary>
    public void OnResetStart() {
        SingletonResource<BoostRegistry>.Instance.ClearInGameBoostActivation(false);

        // Captured before SetupGrid overwrites m_gridSizeX, so the map keeps the stride it was
        // saved with.
        int oldXSize = m_gridSizeX;
        var gridParams = SetupGrid();
        m_xDist = gridParams.xDist;
        m_yDist = gridParams.yDist;
        m_gridSizeX = gridParams.gridSizeX;
        m_gridSizeY = gridParams.gridSizeY;

        // Edit mode stops here, with sizes updated but no blocks made.
        if ( !Application.isPlaying ) return;

        m_liveBlocks.Clear();
        if ( m_grid != null ) {
            for ( int x = 0; x < m_gridSizeX; ++x ) {
                for ( int y = 0; y < m_gridSizeY; ++y ) {
                    if ( m_grid[x, y] != null ) {
                        m_grid[x, y].Destroy();
                    }
                }
            }
        }
        // Every block left in the previous grid was destroyed by the loop above before this fresh
        // array replaces it.
        m_grid = new Block[m_gridSizeX, m_gridSizeY];	// all new blocks

        // Destinations are reset first, then re-added from each GOALDEST cell in the scan below.
        GoalDestination destGoal = m_goals.Find( ( g ) => { return g.GoalType == GoalContext.eGoalType.DESTINATION; } ) as GoalDestination;
        if ( destGoal != null ) {
            destGoal.ResetDestinations();
        }

        List<Block> preplacedBlocks = new List<Block>();
        List<Vector2> goal_fills = new List<Vector2>();

        // Scans column by column, bottom row first within each column.
        for ( int x = 0; x < m_gridSizeX; ++x ) {
            for ( int y = 0; y < m_gridSizeY; ++y ) {

                // Example: with a stride of 20, cell (3, 2) reads entry 43.
                int index = x + y * oldXSize;
                if ( index >= m_groundBlocks.Length || m_groundBlocks[x + y * oldXSize] == eLandscapeBlockTypes.NONE ) continue;

                Vector3 newPos = new Vector3(
                        LeftX + ( (float)x * m_blockSize + m_blockSize / 2 ),
                        BottomY + ( (float)y * m_blockSize + m_blockSize / 2 ),
                        m_topLeft.localPosition.z );

                Block newBlock = null;

                switch ( m_groundBlocks[x + y * oldXSize] ) {
                    // don't add the throne here, is part of preplaced pieces...
                    case eLandscapeBlockTypes.THRONE:
                        break;
                    // This cell gets a preplaced stone and also counts as an area to fill.
                    case eLandscapeBlockTypes.GOALFILL_PREPLACED:
                        newBlock = Instantiate( m_preplacedBlock ) as Block;
                        preplacedBlocks.Add( newBlock );
                        goal_fills.Add( new Vector2( x, y ) );
                        break;
                    case eLandscapeBlockTypes.GOALFILL:
                        goal_fills.Add( new Vector2( x, y ) );
                        break;
                    case eLandscapeBlockTypes.GOALDEST:
                        if ( destGoal != null ) {
                            // don't add a block, add a dest
                            destGoal.AddDest( x, y, newPos );
                        }
                        break;
                    case eLandscapeBlockTypes.PREPLACEDSTONE:
                        newBlock = Instantiate( m_preplacedBlock ) as Block;
                        preplacedBlocks.Add( newBlock );
                        break;
                    case eLandscapeBlockTypes.GRASS:
                    case eLandscapeBlockTypes.SNOW:
                    case eLandscapeBlockTypes.ROCK:
                    case eLandscapeBlockTypes.MARSH:
                        newBlock = Instantiate( m_hiddenBlock ) as Block;
                        // The cell's enum value picks the override effect; the override is left
                        // unset when the array is too short.
                        if ( (int) m_groundBlocks[x + y * oldXSize] < m_groundVFX.Length ) {
                            newBlock.m_overrideImpactVFX = m_groundVFX[(int) m_groundBlocks[x + y * oldXSize]];
                        }
                        if ( (int) m_groundBlocks[x + y * oldXSize] < m_groundSFX.Length ) {
                            newBlock.m_overrideImpactSFX = m_groundSFX[(int) m_groundBlocks[x + y * oldXSize]];
                        }
                        break;
                    case eLandscapeBlockTypes.WATER:
                        newBlock = Instantiate( m_waterBlock ) as Block;
                        break;
                    // The continue skips the block setup below for this cell.
                    default:
                        Debug.LogError( "INVALID landscape block type" );
                        continue;
                }

                // Cells that add only goal data or are skipped leave newBlock null and their grid
                // cell empty.
                if ( newBlock != null ) {
                    newBlock.ActivateBlock();
                    newBlock.transform.parent = m_playPanel.cachedTransform;
                    newBlock.transform.localPosition = newPos;
                    newBlock.m_gridInfo.m_gridX = x;
                    newBlock.m_gridInfo.m_gridY = y;
                    m_grid[x, y] = newBlock;
                }
            } // for forY
        } // for forX

        // The fill goal receives every GOALFILL and GOALFILL_PREPLACED cell in scan order.
        GoalFill goalFill = m_goals.Find( ( g ) => { return g.GoalType == GoalContext.eGoalType.FILL; } ) as GoalFill;
        if ( goalFill != null ) {
            goalFill.AddArea( goal_fills );
        }

        // All preplaced stones become blocks of one locked piece, with m_preplacedBP set to it or
        // to null.
        CreateCodeSpawnedPiece( "BM_PreplacedPiece", preplacedBlocks, out m_preplacedBP );

        // Placing the throne and checking goals are left to the coroutine instead of running now.
        StartCoroutine( WaitOnePlaceThroneCheckGoals() );

        if ( SingletonResource<ScoreVisual>.Exists() ) {
            SingletonResource<ScoreVisual>.Instance.ResetLevelStart();
        }
    }

    /// <summary>
    /// Wraps existing blocks in a new piece object and locks it. With an empty list no object is
    /// made and bp is null.
    /// </summary>
    public void CreateCodeSpawnedPiece( string name, List<Block> blocks, out BlockPiece bp ) {
        if ( blocks.Count > 0 ) {
            var obj = new GameObject( name );
            bp = obj.AddComponent<BlockPiece>();
            bp.AddPreplacedBlocks( blocks );

            // It passes through AddActivePiece before locking, so it counts toward the
            // active-piece achievement check once.
            MonoSingleton<BlockManager>.Instance.AddActivePiece( bp );
            bp.LockPiece();
            // Removed again right after locking, so FindClosestActive and HoldFallingPiece never
            // see it.
            m_activePieces.Remove( bp );
        } else {
            bp = null;
        }
    }

    /// <summary>
    /// Waits one frame after OnResetStart before placing the throne, then another before running
    /// every goal's CheckGoal.
    /// </summary>
    System.Collections.IEnumerator WaitOnePlaceThroneCheckGoals() {
        yield return null;

        // The cast gives null if the spawned piece is not a ThronePiece.
        m_throneInst = PlacePreplacedPiece( m_thronePrefab, m_throneGridXY ) as ThronePiece;
        yield return null;
        if ( m_goals != null ) {
            for ( int i = 0; i < m_goals.Count; ++i ) {
                m_goals[i].CheckGoal();
            }
        }
    }

    public void AnalyticsSceneStart() {
        int level = SingletonResource<LevelsManager>.Instance.GetContext().CurrentLevel;

        JALVANEXAnalytics.OnLevelStart( level.ToString(), new Dictionary<string, string> { { "scene", Application.loadedLevelName } } );
        UC_Analytics.Instance.NotifyPlayed();
    }

    /// <summary>
    /// Sets the boost countdown. After the first boost it uses the entry for the current boost
    /// count, so with two boosts and slop 2 it is 10 plus -2 to 2, that is 8 to 12. With no boosts
    /// it uses the smallest interval.
    /// </summary>
    public void ResetNextBoostPiece( bool firstPiece ) {
        if ( firstPiece ) {
            // Random.Range with ints excludes its upper bound, hence the + 1 to include +Slop.
            m_nextBoostPiece = m_boostPieceSlop + UnityEngine.Random.Range( -m_boostPieceSlop, m_boostPieceSlop + 1 );
        } else {
            // With no boost registered yet, Mathf.Min over the array gives 7 for the defaults.
            m_nextBoostPiece = ( ( m_boostPieces.Count > 0 ) ? m_boostPieceEvery[m_boostPieces.Count - 1] : Mathf.Min( m_boostPieceEvery ) )
                + UnityEngine.Random.Range( -m_boostPieceSlop, m_boostPieceSlop + 1 );
        }
    }

    /// <summary>
    /// Same scheme as the boost countdown, for required pieces.
    /// </summary>
    public void ResetNextRequiredPiece() {
        m_nextRequiredPiece = m_requiredPieceEvery + UnityEngine.Random.Range( -m_requiredPieceSlop, m_requiredPieceSlop + 1 );
    }

    public bool IsGrabbedPiece {
        get {
            return m_grabbedPiece != null;
        }
    }

    public bool GetGrabbedPos( out Vector3 activeLocalPos ) {
        bool hasPiece = m_grabbedPiece != null;
        if ( hasPiece ) {
            activeLocalPos = m_grabbedPiece.AdjLocalPosition;
        } else {
            activeLocalPos = Vector3.zero;
        }

        return hasPiece;
    }

    /// <summary>
    /// Returns the active piece nearest pos in the x-y plane, with closestDist set to the squared
    /// distance. With no live active piece it returns null and float.MaxValue.
    /// </summary>
    public BlockPiece FindClosestActive( Vector3 pos, out float closestDist ) {
        closestDist = float.MaxValue;
        BlockPiece closestPiece = null;
        for ( int i = 0; i < m_activePieces.Count; ++i ) {
            BlockPiece p = m_activePieces[i];

            // this shouldn't be necessary...
            if ( p == null ) {
                continue;
            }

            // ignore z coord
            Vector3 diff = p.AdjLocalPosition - pos;
            diff.z = 0;
            float sqrDist = diff.sqrMagnitude;

            if ( sqrDist < closestDist ) {
                closestDist = sqrDist;
                closestPiece = p;
            }
        }

        return closestPiece;
    }

    /// <summary>
    /// Pieces that are spawned and not yet locked or destroyed; SetPiece and NotifyPieceDestroyed
    /// remove them.
    /// </summary>
    private List<BlockPiece> m_activePieces = new List<BlockPiece>();
    public void AddActivePiece( BlockPiece p ) {
        m_activePieces.Add( p );
        m_activePieces.RemoveNulls( true );

        // Raises the achievement each time a piece is added while seven or more pieces are active,
        // until it unlocks.
        if ( m_activePieces.Count >= 7 && !UC_GameInfo.achievement_JoinTheCircus.IsUnlocked() ) {
            UC_GameInfo.achievement_JoinTheCircus.Add( 1 );
        }
    }

    /// <summary>
    /// Clears away everything not in the castle: all active pieces crumble, then every grid cell
    /// held by a non-castle piece is cleared and its block crumbles.
    /// </summary>
    public void DestroyExtraPieces() {
        m_activePieces.RemoveNulls( false );
        // The loop walks a snapshot, so any change to m_activePieces during CrumbleWhole does not
        // shift the iteration.
        BlockPiece[] copyActive = m_activePieces.ToArray();
        for ( int i = 0; i < copyActive.Length; ++i ) {
            copyActive[i].CrumbleWhole();
        }

        List<Block> crumblingBlocks = new List<Block>();

        for ( int x = 0; x < m_gridSizeX; ++x ) {
            for ( int y = 0; y < m_gridSizeY; ++y ) {
                if ( m_grid[x, y] != null ) {
                    Block crumbleB = m_grid[x, y];
                    if ( crumbleB.m_owningPiece != null && !crumbleB.IsCastlePart ) {
                        crumblingBlocks.Add( crumbleB );

                        // The cell is cleared with destroyed false, so these blocks do not raise
                        // m_destroyedBlocks or make HandleCracked report destruction.
                        ClearSquare( x, y, false );
                    }
                }
            }
        }
        // Crumbling runs after the full grid scan, so the scan sees the grid before any block
        // reacts.
        for ( int i = 0; i < crumblingBlocks.Count; ++i ) {
            crumblingBlocks[i].Crumble();
        }
    }
    /// <summary>
    /// With a prefab given it is just instantiated at the prefab's own position. Otherwise both
    /// countdowns tick and the first option that applies wins: a due required piece, a due boost, a
    /// special piece (by chance, or always when m_pieces is empty), a normal piece, else an error
    /// and null.
    /// </summary>
    public GameObject SpawnPiece( GameObject specificPiece = null ) {
        GameObject go = null;
        if ( specificPiece != null ) {
            go = Instantiate( specificPiece ) as GameObject;
        } else {
            // Both countdowns tick on every random spawn. If both are due at once, the required
            // piece wins and the boost countdown stays at or below 0, so the boost comes on the
            // next spawn.
            --m_nextRequiredPiece;
            --m_nextBoostPiece;

            // The queue runs out once the index reaches its count, and after that only boost,
            // special and normal pieces spawn.
            if ( m_nextRequiredPiece <= 0 && m_requiredPieceIndex < m_requiredPieces.Count ) {
                go = Instantiate( m_requiredPieces[m_requiredPieceIndex].gameObject, m_dropPoint.position, Quaternion.identity ) as GameObject;
                if ( m_requiredPieceIndex < m_requiredPieceRotations.Count ) {
                    go.transform.localRotation = Quaternion.Euler( 0, 0, m_requiredPieceRotations[m_requiredPieceIndex] );
                }
                ++m_requiredPieceIndex;
                ResetNextRequiredPiece();
            } else if ( m_boostPieces.Count > 0 && m_nextBoostPiece <= 0 ) {
                go = Instantiate( m_boostPieces[UnityEngine.Random.Range( 0, m_boostPieces.Count )].gameObject, m_dropPoint.position, Quaternion.identity ) as GameObject;
                ResetNextBoostPiece( false );
            } else if ( m_specialPieces.Length > 0 && (UnityEngine.Random.Range( 0f, 1f ) < m_ChanceOfSpecialPiece || m_pieces.Length == 0) ) {
                // The special prefab is chosen first and may then be replaced by a goal's prefab
                // below.
                GameObject specialPiece = m_specialPieces[UnityEngine.Random.Range( 0, m_specialPieces.Length )].gameObject;
                // Only unfinished piece-count goals qualify; when none remain, the chosen special
                // prefab is kept.
                if ( m_specialPieceBonus && UnityEngine.Random.Range(0f, 1f) < m_ChanceOfRequiredBonusPiece ) {
                    List<GoalPieceCount> unsatisfiedGoals = new List<GoalPieceCount>();
                    for ( int i = 0; i < m_goals.Count; ++i ) {
                        GoalPieceCount g = (m_goals[i] as GoalPieceCount);
                        if ( g != null && !g.IsComplete ) {
                            unsatisfiedGoals.Add( g );
                        }
                    }
                    if ( unsatisfiedGoals.Count > 0 ) {
                        specialPiece = unsatisfiedGoals[UnityEngine.Random.Range( 0, unsatisfiedGoals.Count )].m_piecePrefab.gameObject;
                    }
                }
                go = Instantiate( specialPiece, m_dropPoint.position, Quaternion.identity ) as GameObject;
            } else if ( m_pieces.Length > 0 ) {
                // Normal pieces are picked uniformly from m_pieces.
                go = Instantiate( m_pieces[UnityEngine.Random.Range( 0, m_pieces.Length )].gameObject, m_dropPoint.position, Quaternion.identity ) as GameObject;
            } else {
                Debug.LogError( "No Pieces to Spawn!" );
                return null;
            }
        }

        // make sure newly spawned pieces are added to draw widget hierarchy first
        m_playPanel.AddWidget( go.GetComponent<UIWidget>() );

        // Fires for every spawn, including the throne and swapped pieces, with null if the object
        // has no BlockPiece.
        if ( m_pieceSpawnedCallback != null ) {
            m_pieceSpawnedCallback( go.GetComponent<BlockPiece>() );
        }

        return go;
    }

    /// <summary>
    /// Builds a shuffled, de-duplicated union of the required, special and normal prefabs on first
    /// call. The same list object is then returned every time, so all callers share one order.
    /// </summary>
    public List<BlockPiece> GetPossiblePieces() {
        if ( m_possiblePieces != null ) {
            return m_possiblePieces;
        }

        HashSet<BlockPiece> tmp = new HashSet<BlockPiece>();
        for ( int i = 0; i < m_requiredPieces.Count; ++i ) {
            tmp.Add( m_requiredPieces[i] );
        }
        for ( int i = 0; i < m_specialPieces.Length; ++i ) {
            tmp.Add( m_specialPieces[i] );
        }
        for ( int i = 0; i < m_pieces.Length; ++i ) {
            tmp.Add( m_pieces[i] );
        }
        // The HashSet removes duplicates, such as one prefab queued by several goals.
        m_possiblePieces = new List<BlockPiece>( tmp );
        m_possiblePieces.Shuffle();

        return m_possiblePieces;
    }

    /// <summary>
    /// Each frame resets the drop speed, shows the debug grid if asked and handles cracked blocks.
    /// Weights are recomputed without new cracks only when that handling destroyed blocks.
    /// </summary>
    void LateUpdate() {
        if ( Application.isPlaying ) {
            this.AccelerateDropFactor = 1f;

            if ( UC_Debug.showGridMode > 0 ) {
                ShowGrid();
            }
            if ( HandleCracked() ) {
                RecalcWeights( false );
            }

            if ( MonoSingleton<InGameViewModel>.Instance.Context.DebugEnabled && Time.timeScale > 0 ) {
                // Moving average weighting the new frame at 1/30: an average of 0.02 and a frame
                // of 0.05 give 0.021. Dividing by timeScale undoes the slowed or sped-up game
                // clock.
                m_avgDT = ( ( m_avgDT * 29 ) + ( Time.deltaTime / Time.timeScale ) ) / 30;
                MonoSingleton<InGameViewModel>.Instance.Context.FPSCounter = Mathf.RoundToInt( 1 / m_avgDT );
            }
        }
    }

    /// <summary>
    /// Writes the grid to the on-screen log one row per entry, top row first. Modes: 1 distance to
    /// ground, 2 weight, 3 path count, 4 supported-weight ratio.
    /// </summary>
    private void ShowGrid() {
        string gridType = string.Empty;
        switch ( UC_Debug.showGridMode ) {
            case 1:
                gridType = "dist to ground";
                break;
            case 2:
                gridType = "weight";
                break;
            case 3:
                gridType = "numPaths";
                break;
            case 4:
                gridType = "structure bonuses";
                break;
            default:
                gridType = "you effed it up";
                break;
        }
        OnscreenLog.LogData( "gridType", gridType );
        for ( int y = m_gridSizeY - 1; y >= 0; --y ) {
            // Each cell adds a space and a fixed-width number; empty cells show underscores of the
            // same width.
            string gridLine = string.Empty;
            for ( int x = 0; x < m_gridSizeX; ++x ) {
                if ( UC_Debug.showGridMode == 4 ) {
                    gridLine += " " + ( (m_grid[x, y] == null ) ? "__.__" : ( m_grid[x, y].GetMaxSupportedWeight() / m_grid[x, y].m_type.m_supportMaxWeight ).ToString( "00.00" ) );
                } else if ( UC_Debug.showGridMode == 3 ) {
                    gridLine += " " + (( m_grid[x, y] == null ) ? "__" : m_grid[x, y].m_gridInfo.m_numPaths.ToString( "00" )  );
                } else if ( UC_Debug.showGridMode == 2 ) {
                    gridLine += " " + ( ( m_grid[x, y] == null ) ? "__" : m_grid[x, y].Weight.ToString( "00" ) );
                } else {
                    if ( m_grid[x, y] == null ) {
                        gridLine += " __";
                    } else {
                        // Unreached blocks (int.MaxValue) and negatives show as xx, and distances
                        // above 99 are capped at 99 to keep two digits.
                        int dist = m_grid[x, y].m_gridInfo.m_distToGround;
                        if ( dist == int.MaxValue || dist < 0 ) {
                            gridLine += " xx";
                        } else if ( dist > 99 ) {
                            gridLine += " 99";
                        } else {
                            gridLine += " " + dist.ToString( "00" );
                        }
                    }
                }
            }
            OnscreenLog.LogData( "grid " + y.ToString( "00" ), gridLine );
        }
    }

    /// <summary>
    /// Out-of-range coordinates give null, the same as an empty cell.
    /// </summary>
    public Block GetBlockAt( int x, int y ) {
        if ( x >= 0 && x < m_gridSizeX && y >= 0 && y < m_gridSizeY ) {
            return m_grid[x, y];
        }
        return null;
    }

    /// <summary>
    /// Gives the cell under pos and returns pos snapped to that cell's centre, with z unchanged.
    /// Because xDist is gridSizeX times the cell size, this reduces to floor((x - LeftX) / size):
    /// 95 with 30-unit cells gives column 3 and centre LeftX + 105.
    /// </summary>
    public Vector3 ClampToGrid( Vector3 pos, out int gridX, out int gridY ) {
        float size = m_blockSize;

        float cappedDistX = ( pos.x - LeftX ) / m_xDist;
        float cappedDistY = ( pos.y - BottomY ) / m_yDist;

        // Indices are not clamped: positions outside the grid give negative or too-large indices,
        // which callers test.
        gridX = Mathf.FloorToInt( cappedDistX * m_gridSizeX );
        gridY = Mathf.FloorToInt( cappedDistY * m_gridSizeY );

        pos.x = LeftX + (float) gridX * size + ( size / 2 );
        pos.y = BottomY + (float) gridY * size + ( size / 2 );

        return pos;
    }
    /// <summary>
    /// Accepts fractional cells, as GetCastleMiddle passes, and places them like cell centres.
    /// </summary>
    public Vector3 GetLocalGridPos( float gridX, float gridY ) {
        float size = m_blockSize;
        return new Vector3( LeftX + gridX * size + ( size / 2 ), BottomY + gridY * size + ( size / 2 ), m_topLeft.localPosition.z );
    }

    /// <summary>
    /// Horizontal middle of the grid at row 17 from the bottom, the top edge of the 17-row grid.
    /// </summary>
    public Vector3 GetLinePosition() {
        return new Vector3( LeftX + m_gridSizeX / 2f * m_blockSize, BottomY + 17 * m_blockSize, m_topLeft.localPosition.z );
    }

    /// <summary>
    /// The line is parented to the play panel and sized pixel-perfect from its sprite.
    /// </summary>
    public void SpawnLine() {
        GameObject line = Instantiate( m_heightLinePrefab ) as GameObject;
        line.transform.parent = m_playPanel.cachedTransform;

        line.transform.localPosition = GetLinePosition();
        line.GetComponent<UISprite>().MakePixelPerfect();
    }

    /// <summary>
    /// Checks whether a block can occupy the cell under a position; bNeededCheckBelow asks the grid
    /// overload to test the cell below as well.
    /// </summary>
    public bool CheckSpace( Block block, Vector3 pos, out int gridX, out int gridY, out bool bNeededCheckBelow, out Block occupyingBlock ) {
        // if we're still dropping, cheat, push down a little bit.
        if ( block.m_owningPiece != null && block.m_owningPiece.IsDropping ) {
            // A dropping piece's block is tested 0.45 of a cell lower, 13.5 units with 30-unit
            // cells.
            pos.y -= MonoSingleton<BlockManager>.Instance.m_blockSize * 0.45f;
        }

        ClampToGrid( pos, out gridX, out gridY );
        float howFar = m_gridSizeY * ( pos.y - BottomY ) / m_yDist - gridY;
        bNeededCheckBelow = howFar < 0;
        return CheckSpace( block, gridX, gridY, out occupyingBlock, bNeededCheckBelow );
    }

    /// <summary>
    /// A block can occupy a cell when that cell is empty or already its own piece's. A dropping
    /// block asked to check below needs the cell under it free too, and occupyingBlock names the
    /// last blocker found.
    /// </summary>
    public bool CheckSpace( Block block, int gridX, int gridY, out Block occupyingBlock, bool bCheckOneBelow = false ) {
        occupyingBlock = null;
        if ( gridX < 0 && gridX >= m_gridSizeX && gridY < 0 && gridY >= m_gridSizeY ) {
            return false; // out of bounds
        }

        // With ground kills on, reaching row 0 crumbles the whole piece and the test fails.
        if ( gridY == 0 && m_bGroundKills && block != null ) {
            block.m_owningPiece.CrumbleWhole();
            return false;
        }

        bool bDropping = block.m_owningPiece.IsDropping;
        if ( CheckGridSquare( block.m_owningPiece, gridX, gridY, out occupyingBlock ) ) {
            if ( !bDropping || !bCheckOneBelow || CheckGridSquare( block.m_owningPiece, gridX, gridY - 1, out occupyingBlock ) ) {
                return true;
            }
        }

        return false; // can't place blocks on other blocks
    }

    /// <summary>
    /// Negative rows and columns outside the grid fail. Rows above the grid pass only inside the
    /// top landscape range: with bounds 3 and 16, cell (2, 17) fails. Cells inside the grid pass
    /// when empty or held by bp.
    /// </summary>
    public bool CheckGridSquare( BlockPiece bp, int gridX, int gridY, out Block occupyingBlock ) {
        occupyingBlock = null;
        if ( gridX >= 0 && gridX < m_gridSizeX && gridY >= 0 ) {
            if ( gridY >= m_gridSizeY ) {
                int xMin, xMax;
                GetLandscapeBoundariesForTop( out xMin, out xMax );
                return gridX >= xMin && gridX <= xMax;
            } else {
                occupyingBlock = m_grid[gridX, gridY];
                if ( occupyingBlock == null ) {
                    return true;
                }
                if ( occupyingBlock.m_owningPiece == bp ) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Locks the held piece when it has stayed still for holdTime, is not flagged unsafe and
    /// touches at least one block. Impact effects play at each touched block.
    /// </summary>
    public void TryAttachPiece( float holdTime ) {
        if ( m_grabbedPiece != null && m_grabbedPiece.TimeSinceLastMove >= holdTime && !m_grabbedPiece.IsUnsafePlacement ) {
            var onBlocks = m_grabbedPiece.CheckForAdjacentBlocks();
            if ( onBlocks.Count > 0 ) {
                if ( m_grabbedPiece.m_connectedBoost == BoostContext.eBoostType.BLOCK_GHOST ) {
                    m_grabbedPiece.UpdateGridForAllBlocks();
                }
                // Kept aside because ReleasePiece clears m_grabbedPiece; release sets IsDropping
                // and fires the release callback before LockPiece.
                BlockPiece setThis = m_grabbedPiece;
                ReleasePiece();
                setThis.LockPiece();

                if ( m_dropOnPieceFX != null ) {
                    for ( int i = 0; i < onBlocks.Count; ++i ) {
                        Block b = onBlocks.GetItemAtIndex( i );
                        Instantiate( m_dropOnPieceFX, b.transform.position, Quaternion.identity );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the held piece by whole cells. x is snapped to a cell centre while y keeps its offset
    /// inside the cell. The move is undone when the piece's blocks cannot be written into the grid.
    /// </summary>
    public void TryMovePiece( int direction, int vertical ) {
        if ( CanMovePieces ) {
            if ( m_grabbedPiece != null ) {
                Vector3 localPos = m_grabbedPiece.AdjLocalPosition;

                Vector3 guess = localPos;
                guess.x = localPos.x + direction * m_blockSize;
                guess.y = localPos.y + vertical * m_blockSize;

                int gridX, gridY;
                guess.x = ClampToGrid( guess, out gridX, out gridY ).x;

                m_grabbedPiece.AdjLocalPosition = guess;

                // since we want to be able to slide, it's ok to return prior location
                if ( !m_grabbedPiece.UpdateGridForAllBlocks() ) {
                    m_grabbedPiece.AdjLocalPosition = localPos;
                }
            }
        }
    }

    /// <summary>
    /// Moves the held piece toward the cell under its position plus (x, y) one cell at a time. A
    /// ghost piece jumps straight there. Other pieces walk along their row, then along the column,
    /// then finish the row, and stop at the last cell that fit.
    /// </summary>
    public void TryMovePiece( float x, float y ) {
        // Example: from (4, 10) to (7, 8) with column 6 blocked in row 10, the first walk reaches
        // 5, the second goes down to row 8 in column 5, and the third continues to 6 and 7 in row
        // 8.
        if ( CanMovePieces ) {
            if ( m_grabbedPiece != null ) {
                // want to increment by one cell at a time for grabbing platforms
                Vector3 localPos = m_grabbedPiece.AdjLocalPosition;

                int gridX, gridY;
                ClampToGrid( localPos, out gridX, out gridY );

                Vector3 guess = localPos;
                guess.x = localPos.x + x;
                guess.y = localPos.y + y;
                int newGridX, newGridY;
                guess = ClampToGrid( guess, out newGridX, out newGridY );

                if ( m_grabbedPiece.m_connectedBoost == BoostContext.eBoostType.BLOCK_GHOST ) {
                    m_grabbedPiece.AdjLocalPosition = GetLocalGridPos( newGridX, newGridY );
                    // A ghost notifies itself only when the cell actually changed.
                    if ( newGridX != gridX || newGridY != gridY ) {
                        (m_grabbedPiece as GhostPiece).MovedPiece();
                    }
                } else {
                    // attempt to move directly towards new position
                    // keep moving unless we're blocked
                    int moveX = Mathf.RoundToInt( Mathf.Sign( newGridX - gridX ) );
                    // Mathf.Sign returns 1 for 0, so an unchanged axis steps +1; its loop then
                    // starts at its end value and does not run.
                    int moveY = Mathf.RoundToInt( Mathf.Sign( newGridY - gridY ) );

                    // First walk: along the starting row toward newGridX, inclusive.
                    int xi = gridX + moveX;
                    for ( ; xi != newGridX + moveX; xi += moveX ) {
                        m_grabbedPiece.AdjLocalPosition = GetLocalGridPos( xi, gridY );
                        if ( !m_grabbedPiece.UpdateGridForAllBlocks() ) {
                            break;
                        }
                        localPos = m_grabbedPiece.AdjLocalPosition;
                    }
                    // Steps back to the last column tried, or to gridX when the first step already
                    // failed.
                    xi -= moveX;
                    int yi = gridY + moveY;
                    for ( ; yi != newGridY + moveY; yi += moveY ) {
                        m_grabbedPiece.AdjLocalPosition = GetLocalGridPos( xi, yi );
                        if ( !m_grabbedPiece.UpdateGridForAllBlocks() ) {
                            break;
                        }

                        localPos = m_grabbedPiece.AdjLocalPosition;
                    }
                    // Steps back to the last row tried, then the third walk resumes the column
                    // walk from the next column in that row.
                    yi -= moveY;
                    xi += moveX;
                    for ( ; xi != newGridX + moveX; xi += moveX ) {
                        m_grabbedPiece.AdjLocalPosition = GetLocalGridPos( xi, yi );
                        if ( !m_grabbedPiece.UpdateGridForAllBlocks() ) {
                            break;
                        }
                        localPos = m_grabbedPiece.AdjLocalPosition;
                    }


                    // A failed attempt leaves the piece at the blocked cell, so this restores the
                    // last position that succeeded.
                    m_grabbedPiece.AdjLocalPosition = localPos;
                }
            }
        }
    }

    /// <summary>
    /// Turns the held piece 90 degrees about z. Other pieces are turned back when their blocks no
    /// longer fit, while a ghost is always accepted. On success the piece is notified, one rotate
    /// sound plays from the first block found and the rotate callback fires.
    /// </summary>
    public void TryRotatePiece() {
        if ( CanRotatePieces ) {
            if ( m_grabbedPiece != null && m_grabbedPiece.CanRotate ) {
                Quaternion rotOrig = m_grabbedPiece.transform.localRotation;
                Quaternion rot = Quaternion.Euler( 0, 0, 90 );
                rot = rotOrig * rot;
                m_grabbedPiece.transform.localRotation = rot;

                // GHOST pieces always "rotatable"
                if ( m_grabbedPiece.m_connectedBoost != BoostContext.eBoostType.BLOCK_GHOST && !m_grabbedPiece.UpdateGridForAllBlocks() ) {
                    // The rotation is undone, and no sound or callback runs.
                    m_grabbedPiece.transform.localRotation = rotOrig;
                } else {
                    m_grabbedPiece.NotifyRotated();

                    for ( int i = 0; i < m_grabbedPiece.m_blocks.Length; ++i ) {
                        Block b = m_grabbedPiece.GetBlockAt( i );
                        if ( b != null ) {
                            // rotate sfx at center of piece
                            Instantiate( b.m_type.m_rotateSFX, m_grabbedPiece.transform.position, Quaternion.identity );
                            break;
                        }
                    }

                    // subclass notification
                    if ( m_pieceRotatedCallback != null ) {
                        m_pieceRotatedCallback( m_grabbedPiece );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Activates the new piece in every case. Only when the old piece was held does the new one
    /// take its position and get grabbed as a random swap.
    /// </summary>
    public void SwapGrabbedPiece( BlockPiece oldPiece, BlockPiece newPiece ) {
        newPiece.ActivatePiece();

        // m_grabbedPiece is cleared before GrabPiece, so the swap does not hit the already-holding
        // error.
        if ( m_grabbedPiece == oldPiece ) {
            newPiece.transform.position = m_grabbedPiece.transform.position;
            m_grabbedPiece = null;
            GrabPiece( newPiece, true );
        }
    }

    /// <summary>
    /// Makes bp the held piece, logging but still replacing when another was held. A normal grab
    /// plays the first block's grab sound and fires the grab callback, then stops early when moving
    /// is blocked. Other pieces are then snapped to a cell and written into the grid.
    /// </summary>
    public void GrabPiece( BlockPiece bp, bool randomBlock = false ) {
        if ( m_grabbedPiece != null ) {
            Debug.LogError( "ERR: grabbed new piece when already have piece grabbed??" );
        }

        m_grabbedPiece = bp;

        if ( !randomBlock ) {
            // play sound of first block found that has a grab sound
            for ( int i = 0; i < m_grabbedPiece.m_blocks.Length; ++i ) {
                Block b = m_grabbedPiece.GetBlockAt( i );
                if ( b != null ) {
                    Instantiate( b.m_type.m_grabSFX, m_grabbedPiece.transform.position, Quaternion.identity );
                    break;
                }
            }

            if ( m_pieceGrabbedCallback != null ) {
                m_pieceGrabbedCallback( bp );
            }

            // This early return leaves the piece unsnapped and its dropping flag unchanged.
            if ( !CanMovePieces ) {
                return;
            }
        }

        int gridX, gridY;
        // Ghost pieces are not snapped or written into the grid on grab.
        if ( bp.m_connectedBoost != BoostContext.eBoostType.BLOCK_GHOST ) {
            bp.AdjLocalPosition = ClampToGrid( bp.AdjLocalPosition, out gridX, out gridY );
            bp.UpdateGridForAllBlocks();
        }

        // A random piece swapped in while held falls on outside drag mode, as a held piece does there.
        bp.IsDropping = randomBlock && m_mode != MoveMode.DRAG;
    }

    /// <summary>
    /// In the slide and stick modes the player steers the falling piece: the first piece still
    /// falling is held, and falls on, until it locks. A ghost is not held: it locks only when
    /// touched, so it would keep the hold from the pieces after it.
    /// </summary>
    public void HoldFallingPiece() {
        if ( m_grabbedPiece == null ) {
            // Find returns the first match in list order, the earliest-added piece still active.
            m_grabbedPiece = m_activePieces.Find( ( p ) => { return p != null && !( p is GhostPiece ) && ( p.IsDropping || p.State == BlockPiece.eBlockState.WAITING ); } );
        }
    }

    /// <summary>
    /// Hands the held piece back to falling and clears the hold; with nothing held, the callback
    /// receives null.
    /// </summary>
    public void ReleasePiece() {
        if ( m_grabbedPiece != null ) {
            m_grabbedPiece.IsDropping = true;
        }

        // subclass notification: must come before m_grabbedPiece = null
        if ( m_pieceReleasedCallback != null ) {
            m_pieceReleasedCallback( m_grabbedPiece );
        }

        m_grabbedPiece = null;
    }

    /// <summary>
    /// Sets the factor for this frame only; LateUpdate puts it back to 1.
    /// </summary>
    public void AccelerateDrop() {
        this.AccelerateDropFactor = GameConfig.Instance.m_accelerateFactor; 
    }

    /// <summary>
    /// Drops every reference to a destroyed piece before notifying listeners.
    /// </summary>
    public void NotifyPieceDestroyed( BlockPiece p ) {
        if ( p == m_grabbedPiece ) {
            m_grabbedPiece = null;
        }

        m_activePieces.Remove( p );

        if ( m_pieceDestroyedCallback != null ) {
            m_pieceDestroyedCallback( p );
        }
    }

    /// <summary>
    /// Locks a piece into the grid. It snaps the piece and writes each block into m_grid, playing
    /// each distinct sound once plus impact effects. It then reruns the weights with cracks, reruns
    /// them without cracks if blocks broke, rescores and fires the lock callback.
    /// </summary>
    public void SetPiece( BlockPiece p ) {
        m_activePieces.Remove( p );
        if ( p == m_grabbedPiece ) {
            m_grabbedPiece = null;
        }
        // The piece is snapped to a cell centre before its blocks' cells are compared.
        Vector3 pos = p.AdjLocalPosition;

        int gridX, gridY;
        pos = ClampToGrid( pos, out gridX, out gridY );
        p.AdjLocalPosition = pos;

        // An Extender component gets to act after snapping and before the blocks are written.
        Extender extender = p.GetComponent<Extender>();
        if ( extender != null ) {
            extender.OnPiecePlaced( p );
        }

        int minGridX = Int32.MaxValue, minGridY = Int32.MaxValue, maxGridX = -1, maxGridY = -1;

        // HashSet.Add returns false for a sound already played in this lock, so each clip plays at
        // most once however many blocks carry it.
        HashSet<GameObject> placeSFXSet = new HashSet<GameObject>();
        for ( int i = 0; i < p.m_blocks.Length; ++i ) {
            Block b = p.GetBlockAt( i );
            if ( b != null ) {
                GameObject pSFX = b.m_type.m_placeSFX;
                if ( p.BlockStringID != m_thronePrefab.BlockStringID && pSFX != null && placeSFXSet.Add( pSFX ) ) {
                    Instantiate( pSFX, p.transform.position, Quaternion.identity );
                }
                // Extender and support boost pieces also play their boost's place sound once.
                switch ( p.m_connectedBoost ) {
                    case BoostContext.eBoostType.BLOCK_EXTENDER:
                    case BoostContext.eBoostType.BLOCK_SUPPORT:
                        pSFX = (SingletonResource<BoostRegistry>.Instance.GetBoost( p.m_connectedBoost ) as BlockBoost).m_placeSfx;
                        if ( pSFX != null && placeSFXSet.Add( pSFX ) ) {
                            Instantiate( pSFX, p.transform.position, Quaternion.identity );
                        }
                        break;
                }

                int newGridX, newGridY;
                ClampToGrid( b.GetRotatedPos(), out newGridX, out newGridY );
                // Each block's recorded cell should equal the cell under its rotated position; a
                // mismatch is only logged.
                if ( newGridX != b.m_gridInfo.m_gridX || newGridY != b.m_gridInfo.m_gridY ) {
                    Debug.LogError( "FAILURE: something went wrong during setting of piece!" );
                }

                minGridX = Mathf.Min( minGridX, newGridX );
                minGridY = Mathf.Min( minGridY, newGridY );
                maxGridX = Mathf.Max( maxGridX, newGridX );
                maxGridY = Mathf.Max( maxGridY, newGridY );

                // Throne blocks skip effects and grid writing here.
                if ( p.BlockStringID != m_thronePrefab.BlockStringID ) {
                    // Blocks in row 0 or below get the ground effect and are not written into
                    // m_grid by this loop.
                    if ( newGridY <= 0 ) {
                        if ( m_dropGroundFX != null ) {
                            Instantiate( m_dropGroundFX, b.transform.position, Quaternion.identity );
                        }
                    } else if ( newGridX >= 0 && newGridX < m_gridSizeX && newGridY >= 0 && newGridY < m_gridSizeY ) {
                        // Here the row is at least 1, so reading the cell below stays in range.
                        m_grid[newGridX, newGridY] = b;
                        Block below = m_grid[newGridX, newGridY - 1];
                        // Impact effects fire only when the block lands on a different piece or on
                        // landscape; the block's override effect is used first, then
                        // m_dropOnPieceFX.
                        if ( newGridY > 0 && below != null && below.m_owningPiece != p ) {
                            GameObject impSFX = below.m_overrideImpactVFX;
                            if ( impSFX == null ) {
                                impSFX = m_dropOnPieceFX;
                            }
                            if ( impSFX != null ) {
                                Instantiate( impSFX, b.transform.position, Quaternion.identity );
                            }
                            impSFX = below.m_overrideImpactSFX;
                            if ( impSFX != null && placeSFXSet.Add( impSFX ) ) {
                                Instantiate( impSFX, p.transform.position, Quaternion.identity );
                            }
                        }
                    }
                }
            }
        }

        // The first pass may add cracks. If handling them destroys blocks, a second pass without
        // new cracks spreads weight over what remains.
        RecalcWeights(true);
        if ( HandleCracked() ) {
            RecalcWeights(false);
        }

        ReCheckScore(p);

        if ( m_pieceAddedCallback != null ) {
            m_pieceAddedCallback( p );
        }
    }

    /// <summary>
    /// Scores the move (except for the throne) and checks every goal. When all goals hold and the
    /// level is not already won, it runs the win sequence once. That stops spawning and crumbles
    /// stray pieces, awards achievements and a life, and reports the score before the level-ended
    /// handler.
    /// </summary>
    public void ReCheckScore( BlockPiece p = null ) {
        if ( p == null || p.BlockStringID != m_thronePrefab.BlockStringID ) {
            SingletonResource<ScoreManager>.Instance.CalcScoreInGame( p );
        }

        // update goals
        if ( m_goals != null ) {
            // With no goals in the list this stays true, so the level counts as won.
            bool holdsGoals = true;
            for ( int i = 0; i < m_goals.Count; ++i ) {
                bool wasComplete = m_goals[i].IsComplete;
                // CheckGoal runs before the && below, so every goal is rechecked even after one
                // fails.
                bool isComplete = m_goals[i].CheckGoal();
                holdsGoals = isComplete && holdsGoals;

                if ( !wasComplete && isComplete ) {
                    SingletonResource<ScoreVisual>.Instance.SpawnGoalEffect( m_goals[i] );
                }
            }

            // Debug flag that forces one win and then clears itself.
            if ( UC_Debug.bWin ) {
                holdsGoals = true;
                UC_Debug.bWin = false;
            }
            // The WON test keeps the win sequence from running twice.
            if ( holdsGoals && m_state != eState.WON ) {
                m_state = eState.WON;
                if ( MonoSingleton<PopupManager>.Exists() ) {
                    MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable( false, "BlockManager" );
                }

                // fastforward through slowmo
                if ( SlowMo.s_cancelSlowMo != null ) {
                    SlowMo.s_cancelSlowMo();
                }
                // A grid boost still aiming is put away, its cursor and collider with it.
                SingletonResource<BoostRegistry>.Instance.ClearInGameBoostActivation( true );

                // Destination crowns are hidden before spawning stops and stray pieces crumble.
                GoalDestination destGoal = m_goals.Find( ( g ) => { return g.GoalType == GoalContext.eGoalType.DESTINATION; } ) as GoalDestination;
                if ( destGoal != null ) {
                    destGoal.HideCrowns();
                }

                MonoSingleton<BlockDeliveryBase>.Instance.StopSpawning();
                DestroyExtraPieces();

                MonoSingleton<MusicPlayer>.Instance.FadeOut( true, 0.25f );
                Instantiate( m_sfxWin );
                if(m_fanFareFX != null) {
                    Instantiate( m_fanFareFX, Camera.main.transform.position, m_fanFareFX.transform.rotation );
                    // Schedules InstantiateFireworksSFX once per child particle system of the
                    // prefab, after that system's start delay.
                    for(int i = 0; i < m_fanFareFX.transform.childCount; i++) {
                        ParticleSystem ps = m_fanFareFX.transform.GetChild(i).GetComponent<ParticleSystem>();
                        if(ps != null) {
                            Invoke("InstantiateFireworksSFX", ps.startDelay);
                        }
                    }
                }
                AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context.GainLife();

                // The speed achievement needs the timer, rounded up, to be at least 30 when the
                // level is won.
                if ( FailCond is FailTimer ) {
                    if ( !UC_GameInfo.achievement_SpeedyEngineering.IsUnlocked() ) {
                        if ( Mathf.Ceil( MonoSingleton<InGameViewModel>.Instance.Context.Timer ) >= 30.0f ) {
                            UC_GameInfo.achievement_SpeedyEngineering.Add( 1 );
                        }
                    }
                }

                GoalBlockCount goalBlockCount = null;
                for ( int i = 0; i < m_goals.Count; ++i ) {
                    if ( m_goals[i] is GoalBlockCount ) {
                        goalBlockCount = (m_goals[i] as GoalBlockCount);
                    }
                }

                int numBlocks = CountBlocks();

                if ( m_crackedBlocks.Count >= 30 ) {
                    if ( !UC_GameInfo.achievement_ShoddyFoundation.IsUnlocked() ) {
                        UC_GameInfo.achievement_ShoddyFoundation.Add( 1 );
                    }
                }

                if ( AutoCreatedSingleton<SocialGateManager>.Instance.m_context.IsDoingQuest ) {
                    AutoCreatedSingleton<SocialGateManager>.Instance.m_context.CompleteQuest();
                }

                // Runs when the final score is ready: it re-enables the back button and reports
                // the beat level. In the editor with no ViewModel it resets the level, otherwise
                // it calls the level-ended delegate if one is set.
                SingletonResource<ScoreManager>.Instance.CalcScore( ( score ) => {
                    MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable( true, "BlockManager" );
                    SingletonResource<LevelsManager>.Instance.ReportBeatCurrentLevel( score );
                    if ( ( Application.isEditor ) && !MonoSingleton<ViewModel>.Exists() ) {
				        AutoCreatedSingleton<JALVANEXLevelResetManager>.Instance.Reset();
                    } else if ( MonoSingleton<ViewModel>.Instance.Context.m_LevelEndedDelegate != null ) {
                        MonoSingleton<ViewModel>.Instance.Context.m_LevelEndedDelegate();
                    }
                } );
            }
        }
    }

    private void InstantiateFireworksSFX() {
    }

    /// <summary>
    /// Only records the block; HandleCracked and the weight passes act on the list later.
    /// </summary>
    public void AddCracked( Block b ) {
        m_crackedBlocks.Add( b );
    }

    /// <summary>
    /// A cracked block crumbles only once its grid info says it will.
    /// </summary>
    private static void HandleCracked( Block b ) {
        if ( b.m_gridInfo.WillCrumble ) {
            b.Crumble();
        }
    }

    /// <summary>
    /// Crumbles every cracked block that is ready, then compacts the list. It returns true only
    /// when m_destroyedBlocks rose during the pass.
    /// </summary>
    private bool HandleCracked() {
        // remove dead things, see into what happens...
        int destrLast = m_destroyedBlocks;
        ForeachCrackedBlock( HandleCracked );
        // Drops the entries ForeachCrackedBlock set to null.
        m_crackedBlocks.RemoveNulls( true );
        return m_destroyedBlocks > destrLast;
    }

    /// <summary>
    /// Crumbled blocks count as dead along with null and destroyed references.
    /// </summary>
    static private bool IsNotLiveBlock( Block b ) {
        return ( b == null || b.Equals( null ) || b.IsCrumbled );
    }

    /// <summary>
    /// Prunes dead blocks first, then picks uniformly from the non-ground, non-water live blocks;
    /// it returns null when none remain.
    /// </summary>
    public Block GetRandomLiveBlock() {
        m_liveNoGroundBlocks.RemoveMatchPredicate(IsNotLiveBlock);
        if ( m_liveNoGroundBlocks.Count == 0 ) {
            return null;
        }
        return m_liveNoGroundBlocks[UnityEngine.Random.Range( 0, m_liveNoGroundBlocks.Count )];
    }

    /// <summary>
    /// Calls func on each block still cracked. Other entries are set to null instead of removed, so
    /// indices stay valid while func runs.
    /// </summary>
    public void ForeachCrackedBlock( Action<Block> func ) {
        for ( int i = 0; i < m_crackedBlocks.Count; ++i ) {
            Block curB = m_crackedBlocks[i];
            if ( curB != null && curB.m_gridInfo.IsCracked ) {
                func( curB );
            } else {
                m_crackedBlocks[i] = null;
            }
        }
    }

    /// <summary>
    /// Reading the count also prunes dead and no-longer-cracked entries from the list.
    /// </summary>
    public int CrackedBlockCount {
        get {
            m_crackedBlocks.RemoveMatchPredicate(x=> { return IsNotLiveBlock( x ) || !x.m_gridInfo.IsCracked; } );
            return m_crackedBlocks.Count;
        }
    }

    /// <summary>
    /// Counts distinct valid SpecialPieces in the castle whose sprite name matches p's. A piece
    /// with several castle blocks counts once, and a null p gives 0.
    /// </summary>
    public int CountSpecialPiece( SpecialPiece p ) {
        if ( p == null ) {
            return 0;
        }

        string SPID = p.GetSpriteName();

        HashSet<BlockPiece> copies = new HashSet<BlockPiece>();
        for ( int i = 0; i < m_liveBlocksLargestGroup.Count; ++i ) {
            SpecialPiece piece = m_liveBlocksLargestGroup[i].m_owningPiece as SpecialPiece;
            if ( piece != null && piece.GetSpriteName() == SPID && piece.IsValid ) {
                copies.Add( piece );
            }
        }
        return copies.Count;
    }

    /// <summary>
    /// Builds one PieceMatch per distinct valid piece owning castle blocks. pieceLocations keeps
    /// the first piece for each grid hash, and matches groups the pieces by BlockStringID.
    /// </summary>
    public void GetSpecialPieceLocations( out Dictionary<int, GoalMatchConstruct.PieceMatch> pieceLocations, out Dictionary<string, List<GoalMatchConstruct.PieceMatch>> matches ) {
        matches = new Dictionary<string, List<GoalMatchConstruct.PieceMatch>>();
        pieceLocations = new Dictionary<int, GoalMatchConstruct.PieceMatch>();

        HashSet<BlockPiece> visited = new HashSet<BlockPiece>();
        for ( int i = 0; i < m_liveBlocksLargestGroup.Count; ++i ) {
            BlockPiece piece = m_liveBlocksLargestGroup[i].m_owningPiece;
            if ( piece != null && piece.IsValid && visited.Add( piece ) ) {
                string pieceID = piece.BlockStringID;
                GoalMatchConstruct.PieceMatch match = new GoalMatchConstruct.PieceMatch();
                match.piece = piece;
                match.blockPieceID = pieceID;
                // Rotation is rounded to whole degrees and wrapped, so 270.2 gives 270 and 360
                // gives 0.
                match.rotation = Mathf.RoundToInt( piece.transform.localRotation.eulerAngles.z ) % 360;
                ClampToGrid( piece.AdjLocalPosition, out match.gridX, out match.gridY );

                if ( !pieceLocations.ContainsKey( match.GetGridHash() ) ) {
                    pieceLocations.Add( match.GetGridHash(), match );
                }

                List<GoalMatchConstruct.PieceMatch> addMatch;
                // The first piece seen with an ID creates its list.
                if ( !matches.TryGetValue( pieceID, out addMatch ) ) {
                    addMatch = new List<GoalMatchConstruct.PieceMatch>();
                    matches.Add( pieceID, addMatch );
                }
                addMatch.Add( match );
            }
        }
    }

    /// <summary>
    /// Castle size in blocks, as of the last RecalcWeights.
    /// </summary>
    public int CountBlocks() {
        // this list is the largest group of attached pieces
        return m_liveBlocksLargestGroup.Count;
    }
	
    /// <summary>
    /// Number of rows the castle spans, lowest to highest inclusive: rows 2 to 6 give 5, and an
    /// empty castle gives 0.
    /// </summary>
    public int CastleHeight() {
        int minGridY = Int32.MaxValue, maxGridY = Int32.MinValue;

        if ( m_liveBlocksLargestGroup.Count == 0 ) {
            return 0;
        }

        for ( int i = 0; i < m_liveBlocksLargestGroup.Count; ++i ) {
            Block b = m_liveBlocksLargestGroup[i];
            if ( b == null ) {
                continue;
            }
            int y = b.m_gridInfo.m_gridY;

            if ( y < minGridY ) {
                minGridY = y;
            }
            if ( y > maxGridY ) {
                maxGridY = y;
            }
        }
        return ( maxGridY - minGridY ) + 1;
    }

    /// <summary>
    /// Writes a block into its own recorded cell. An occupied cell is kept with a warning, and
    /// out-of-range cells are ignored.
    /// </summary>
    public void SetSquare( Block b ) {
        int x = b.m_gridInfo.m_gridX, y = b.m_gridInfo.m_gridY;
        if ( x >= 0 && x < m_gridSizeX && y >= 0 && y < m_gridSizeY ) {
            if ( m_grid[x, y] != null ) {
                Debug.LogWarning( "SetSquare, setting square owned by piece: " + b.m_owningPiece.name + " to block owned by piece: " + m_grid[x, y].m_owningPiece.name );
                return;
            }
            m_grid[x, y] = b;
        }
    }

    public int DestroyedBlocks {
        get { return m_destroyedBlocks; }
    }

    /// <summary>
    /// Empties a cell, counting a destroyed block when asked. A ScaffoldBlock hands the cell back
    /// to the block it covered instead of leaving it empty.
    /// </summary>
    public void ClearSquare( int x, int y, bool destroyed = false ) {
        if ( x >= 0 && x < m_gridSizeX && y >= 0 && y < m_gridSizeY ) {
            if ( m_grid[x, y] != null && destroyed ) {
                ++m_destroyedBlocks;
            }
            if ( m_grid[x, y] != null && m_grid[x, y] is ScaffoldBlock ) {
                m_grid[x, y] = ( m_grid[x, y] as ScaffoldBlock ).m_prevBlock;
            } else {
                m_grid[x, y] = null;
            }
        }
    }

    private void DebugLogBlocks( List<Block> blocks ) {
        string toLog = string.Empty;
        foreach ( var block in blocks ) {
            toLog += block.m_gridInfo.m_distToGround + ", ";
        }
        UnityEngine.Debug.Log( toLog );
    }

    /// <summary>
    /// Recomputes structure. Ground blocks seed a flood that gives each connected locked block its
    /// distance to ground. Weight is then passed from the farthest blocks back toward the ground.
    /// Locked blocks the flood never reached crumble, reached ones have their load checked, and the
    /// castle group is rebuilt.
    /// </summary>
    public void RecalcWeights( bool addCracks, float scalar = 1 ) {
        List<Block> blocksToDistProcess = new List<Block>();

        // Dead and crumbled blocks are pruned first, so every entry below is live.
        m_liveBlocks.RemoveMatchPredicate(IsNotLiveBlock);

        // initialize all blocks
        for ( int i = 0; i < m_liveBlocks.Count; ++i ) {
            Block b = m_liveBlocks[i];
            // Blocks owned by no piece are landscape and act as fixed seeds.
            if ( b.m_owningPiece == null ) {
                b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.DIST_PROCESSED;

				// if water, treat like an immutable thing
                if ( b.m_type.m_type == BlockType.eBlockType.WATER ) {
                    // Water gets the unreached distance and is not seeded, so nothing counts as
                    // supported through it.
                    b.m_gridInfo.m_distToGround = Int32.MaxValue;
                }
				else {
					// A landscape block's distance is its row: one at row 3 gets 3, so a piece
					// block resting on it gets 4.
					b.m_gridInfo.m_distToGround = b.m_gridInfo.m_gridY;
					
					b.m_gridInfo.m_numPaths = 1;
					
					blocksToDistProcess.Add( b );
				}
            } else if ( b.m_type.m_type == BlockType.eBlockType.SCAFFOLDING && b.m_gridInfo.m_gridY == 0 ) {
                // Scaffolding standing on row 0 counts as grounded, like landscape.
                b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.DIST_PROCESSED;
                b.m_gridInfo.m_distToGround = 0;
                b.m_gridInfo.m_numPaths = 1;

                blocksToDistProcess.Add( b );
            } else {
                // Every other block starts unreached with no weight; one still UNMARKED after the
                // flood crumbles below if it is locked.
                b.m_gridInfo.m_numPaths = 0;
                b.m_gridInfo.m_distToGround = Int32.MaxValue;
                b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.UNMARKED;
                b.m_gridInfo.m_weight = 0;
            }
            b.m_gridInfo.m_weightFromNeighbors = 0;
        }

        // flood dist to ground (non-owned by piece-only first)
        List<Block> processedDist = new List<Block>();
        // i is reset to the last index each pass, so the loop takes the last element of the
        // freshly sorted list until it is empty.
        for ( int i = blocksToDistProcess.Count - 1; i >= 0; i = blocksToDistProcess.Count - 1 ) {
            // List.Sort without a comparer orders by Block's own default comparison, which decides
            // which block expands next.
            blocksToDistProcess.Sort();

            Block curB = blocksToDistProcess[i];
            blocksToDistProcess.RemoveAt( i );

            processedDist.Add( curB );

            int x = curB.m_gridInfo.m_gridX;
            int y = curB.m_gridInfo.m_gridY;

            // Up, left, right, down. Each reached neighbour gets this block's distance plus 1, and
            // each already-reached closer neighbour adds a path.
            ProcessDistToGround( x, y + 1, curB, blocksToDistProcess );
            ProcessDistToGround( x - 1, y, curB, blocksToDistProcess );
            ProcessDistToGround( x + 1, y, curB, blocksToDistProcess );
            ProcessDistToGround( x, y - 1, curB, blocksToDistProcess );
        }
        blocksToDistProcess = processedDist;

        // process weight
        for ( int i = blocksToDistProcess.Count - 1; i >= 0; --i ) {
            // Walks the flood order backwards, so the last blocks reached are weighed before the
            // blocks that reached them.
            Block curB = blocksToDistProcess[i];
            // Blocks already weighed, for example as members of an earlier same-distance group,
            // are skipped.
            if ( curB.m_gridInfo.m_step >= Block.GridInfo.ProcessingStep.WEIGHT_PROCESSED ) {
                continue;
            }

            // Collects the connected blocks at this same distance; the list grows while it is
            // iterated.
            List<Block> sameBlockGroup = new List<Block>();
            sameBlockGroup.Add( curB );

            // all same blockGroup distToGround will be connected also
            // no need to add the neighbors next pass, their datas will get merged...
            for ( int j = 0; j < sameBlockGroup.Count; ++j ) {
                Block dupB = sameBlockGroup[j];
                int x = dupB.m_gridInfo.m_gridX;
                int y = dupB.m_gridInfo.m_gridY;

                int numSmallerNeighbors = 0;
                int smallerNeighborTot = 0;

                List<Block> sameDist = new List<Block>();

                OrganizeNeighbors( x - 1, y, dupB, sameDist, ref numSmallerNeighbors, ref smallerNeighborTot );
                OrganizeNeighbors( x + 1, y, dupB, sameDist, ref numSmallerNeighbors, ref smallerNeighborTot );
                OrganizeNeighbors( x, y - 1, dupB, sameDist, ref numSmallerNeighbors, ref smallerNeighborTot );
                OrganizeNeighbors( x, y + 1, dupB, sameDist, ref numSmallerNeighbors, ref smallerNeighborTot );

				// if we don't have any neighbors below, or on the same level, then weight won't be recalc...
                if ( sameDist.Count > 0 ) {
                    // A member passes m_neighborDistribution of its received weight evenly to its
                    // same-distance neighbours and keeps the rest. With 10 received, a share of
                    // 0.5 and two neighbours, each neighbour's m_weight gains 2.5 and 5 stays.
                    float distributeThis = dupB.m_gridInfo.m_weightFromNeighbors * GameConfig.Instance.m_neighborDistribution;
                    dupB.m_gridInfo.m_weightFromNeighbors *= 1 - GameConfig.Instance.m_neighborDistribution;
					
                    float sameDistFrac = distributeThis / sameDist.Count;
                    for ( int k = 0; k < sameDist.Count; ++k ) {
                        Block sameB = sameDist[k];
                        sameB.m_gridInfo.m_weight += sameDistFrac;
                        if ( !sameBlockGroup.Contains( sameB ) ) {
                            sameBlockGroup.Add( sameB );
                        }
                    }
                }
            }

            // Members then fold what they gathered into their received weight before ProcessWeight
            // adds their own type weight.
            if ( sameBlockGroup.Count > 1 ) {
                for ( int j = 0; j < sameBlockGroup.Count; ++j ) {
                    Block sameB = sameBlockGroup[j];

                    sameB.m_gridInfo.m_weightFromNeighbors += sameB.m_gridInfo.m_weight;
                    ProcessWeight( sameB, scalar );
                }
            } else {
                ProcessWeight( curB, scalar );
            }
        }

        // don't want anything like a scaffolding, that because of weight ends up being broken, counted as a neighbor...
        blocksToDistProcess.RemoveMatchPredicate(
            ( x ) => { return x == null || x.m_owningPiece == null; }, false );

        // Landscape blocks were removed from the processed list just before this, so only piece
        // blocks go on to the castle pass. The set makes PostWeightDistribution run once per
        // piece.
        HashSet<BlockPiece> pieces = new HashSet<BlockPiece>();
        for ( int i = 0; i < m_liveBlocks.Count; ++i ) {
            Block b = m_liveBlocks[i];
            if ( b != null ) {
                // Only landscape and locked-piece blocks are judged; blocks of moving pieces are
                // left alone.
                if ( b.m_owningPiece == null || b.m_owningPiece.IsLocked ) {
                    switch ( b.m_gridInfo.m_step ) {
                        // Never reached from the ground, so the block crumbles.
                        case Block.GridInfo.ProcessingStep.UNMARKED:
                            b.Crumble();
                            break;
                        case Block.GridInfo.ProcessingStep.WEIGHT_PROCESSED:
                            // process each piece only once
                            if ( b.m_owningPiece != null && pieces.Add( b.m_owningPiece ) ) {
                                b.m_type.PostWeightDistribution( b.m_owningPiece );
                            }
                            // Every weighed block checks its load; addCracks decides whether
                            // overload may crack it.
                            b.m_gridInfo.CheckWeight( addCracks );
                            break;
                    }
                }
            }
        }

        // Needs m_throneInst placed, since the castle search starts at its first block.
        ProcessCastleAttachedToThrone( blocksToDistProcess );

        // Static hook fired after every recalculation.
        if(ReinforceBoostUI.s_onRecalcWeight != null) {
            ReinforceBoostUI.s_onRecalcWeight();
        }
    }

    /// <summary>
    /// Overwrites in place and appends only past the end. castleCount is the running count of castle
    /// blocks, and the caller has already cleared the list.
    /// </summary>
    private void MarkAsCastleBlock( Block b, ref int castleCount ) {
        // Reuses slots from the previous castle list before growing it.
        if ( castleCount >= m_liveBlocksLargestGroup.Count ) {
            m_liveBlocksLargestGroup.Add( b );
        } else {
            m_liveBlocksLargestGroup[castleCount] = b;
        }
        ++castleCount;
        b.IsCastlePart = true;
        b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED;
    }

    /// <summary>
    /// Rebuilds the castle as every locked piece block joined to the throne's first block through
    /// other piece blocks; landscape never links two parts. Listed blocks left outside the group
    /// lose their castle flag.
    /// </summary>
    private void ProcessCastleAttachedToThrone( List<Block> blocks ) {
        Stack<Block> depthStack = new Stack<Block>();

        int castleCount = 0;

        // Cleared first, so MarkAsCastleBlock always appends from index 0.
        m_liveBlocksLargestGroup.Clear();

        // everything connected to the throne is the castle - depth first search...
        depthStack.Push( m_throneInst.GetBlockAt( 0 ) );

        // Depth-first search; blocks may be pushed more than once, and the step check below skips
        // repeats.
        while ( depthStack.Count > 0 ) {
            Block b = depthStack.Pop();

            // CASTLE_GROUP_PROCESSED marks a block already placed in the castle.
            if ( b.m_gridInfo.m_step >= Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED ) {
                continue;
            }

            MarkAsCastleBlock( b, ref castleCount );
            int x = b.m_gridInfo.m_gridX;
            int y = b.m_gridInfo.m_gridY;

            PushNeighborForCastleGroup( x, y - 1, b, depthStack, CountLandscape.CASTLE_ONLY );
            PushNeighborForCastleGroup( x - 1, y, b, depthStack, CountLandscape.CASTLE_ONLY );
            PushNeighborForCastleGroup( x + 1, y, b, depthStack, CountLandscape.CASTLE_ONLY );
            PushNeighborForCastleGroup( x, y + 1, b, depthStack, CountLandscape.CASTLE_ONLY );
        }

        // all rest is unlocked and uncastlePart
        for ( int i = 0; i < blocks.Count; ++i ) {
            // These blocks are neither in the castle nor the throne; the list holds only piece
            // blocks by this point.
            Block curB = blocks[i];
            if ( curB != null && curB.m_gridInfo.m_step != Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED ) {
                curB.IsCastlePart = false;
            }
        }
    }

    private void ProcessCastleChunks( List<Block> blocks ) {
        // ignores the fact the block manager must be a linear level pop from the throne

        Stack<Block> depthStack = new Stack<Block>();
        List<int> groupCount = new List<int>();
        int curGroup = 0;
        int bestGroup = 0;

        for ( int i = 0; i < blocks.Count; ++i ) {
            Block b = blocks[i];
            if ( b.m_gridInfo.m_step >= Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED ) {
                continue;
            }

            groupCount.Add( 0 );
            depthStack.Push( b );

            while ( depthStack.Count > 0 ) {
                b = depthStack.Pop();

                if ( b.m_gridInfo.m_step >= Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED ) {
                    continue;
                }

                ++groupCount[curGroup];

                b.m_gridInfo.m_blockGroup = curGroup;
                b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED;

                int x = b.m_gridInfo.m_gridX;
                int y = b.m_gridInfo.m_gridY;

                PushNeighborForCastleGroup( x, y - 1, b, depthStack, CountLandscape.CASTLE_ONLY );
                PushNeighborForCastleGroup( x - 1, y, b, depthStack, CountLandscape.CASTLE_ONLY );
                PushNeighborForCastleGroup( x + 1, y, b, depthStack, CountLandscape.CASTLE_ONLY );
                PushNeighborForCastleGroup( x, y + 1, b, depthStack, CountLandscape.CASTLE_ONLY );
            }

            // inferior blockgroups will have a smaller count...
            if ( groupCount[bestGroup] < groupCount[curGroup] ) {
                bestGroup = curGroup;
            }
            ++curGroup;
        }

        int prevCastleCount = m_liveBlocksLargestGroup.Count;
        m_liveBlocksLargestGroup.RemoveMatchPredicate(IsNotLiveBlock);

        if ( groupCount.Count > 0 ) {
            if ( m_liveBlocksLargestGroup.Count != prevCastleCount || groupCount[bestGroup] > m_liveBlocksLargestGroup.Count ) {
                int castleGroupsMatch = 0;
                for ( int i = 0; i < blocks.Count; ++i ) {
                    Block curB = blocks[i];
                    if ( curB.m_gridInfo.m_blockGroup == bestGroup ) {
                        if ( castleGroupsMatch >= m_liveBlocksLargestGroup.Count ) {
                            m_liveBlocksLargestGroup.Add( curB );
                        } else {
                            m_liveBlocksLargestGroup[castleGroupsMatch] = curB;
                        }
                        ++castleGroupsMatch;
                        curB.IsCastlePart = true;
                    } else {
                        curB.IsCastlePart = false;
                    }
                }
                if ( castleGroupsMatch < m_liveBlocksLargestGroup.Count ) {
                    m_liveBlocksLargestGroup.RemoveRange( castleGroupsMatch, m_liveBlocksLargestGroup.Count - castleGroupsMatch );
                }
            }
        }
    }

    /// <summary>
    /// Pushes the block at (x, y) when it is in range, belongs to no piece or to a locked one, has
    /// not joined a group yet and matches the mode. CASTLE_ONLY takes piece blocks. LANDSCAPE_ONLY
    /// takes landscape blocks of type THRONE. LANDSCAPE_AND_SCORED_CASTLE takes those plus castle
    /// piece blocks.
    /// </summary>
    private void PushNeighborForCastleGroup( int x, int y, Block b, Stack<Block> depthStack, CountLandscape countLandscape ) {
        if ( x < 0 || x >= m_gridSizeX ) {
            return;
        }
        if ( y < 0 || y >= m_gridSizeY ) {
            return;
        }
        if ( m_grid[x, y] == null ) {
            return;
        }
        Block neighB = m_grid[x, y];
        // Blocks of pieces that are still moving never join any group.
        if ( neighB.m_owningPiece != null && neighB.m_owningPiece.State != BlockPiece.eBlockState.LOCKED ) {
            return;
        }

        if ( neighB.m_gridInfo.m_step < Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED ) {
            switch ( countLandscape ) {
                case CountLandscape.CASTLE_ONLY:
                    if ( neighB.m_owningPiece != null ) {
                        depthStack.Push( neighB );
                    }
                    break;
                case CountLandscape.LANDSCAPE_ONLY:
                    if ( neighB.m_owningPiece == null && neighB.m_type.m_type == BlockType.eBlockType.THRONE ) {
                        depthStack.Push( neighB );
                    }
                    break;
                case CountLandscape.LANDSCAPE_AND_SCORED_CASTLE:
                    if ( ( neighB.m_owningPiece == null && neighB.m_type.m_type == BlockType.eBlockType.THRONE ) ||
                        ( neighB.m_owningPiece != null && neighB.IsCastlePart ) ) {
                        depthStack.Push( neighB );
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Extends the distance flood from b to the cell at (x, y). Blocks of unlocked pieces are only
    /// marked. A neighbour already reached and closer to ground adds one path to b. A fresh
    /// neighbour that b can connect to gets b's distance plus 1 and joins the queue.
    /// </summary>
    private void ProcessDistToGround( int x, int y, Block b, List<Block> blocksToDistProcess ) {
        if ( x < 0 || x >= m_gridSizeX ) {
            return;
        }
        if ( y < 0 || y >= m_gridSizeY ) {
            return;
        }
        if ( m_grid[x, y] == null ) {
            return;
        }
        Block neigh = m_grid[x, y];
        // Marking the moving piece's block as processed keeps the flood from entering it.
        if ( neigh.m_owningPiece != null && !neigh.m_owningPiece.IsLocked ) {
            neigh.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.DIST_PROCESSED;
            return;
        }

        // An already reached neighbour is never updated again; the flood takes the lowest block
        // first, so first reach sets its distance.
        if ( neigh.m_gridInfo.m_step == Block.GridInfo.ProcessingStep.DIST_PROCESSED ) {
            if ( neigh.m_gridInfo.m_distToGround < b.m_gridInfo.m_distToGround ) {
                ++b.m_gridInfo.m_numPaths;
            }
        } else {
            // don't allow soft connections yet
            if ( !b.CanConnectTo( neigh ) ) {
                // Blocks that will not connect stay unreached and, if locked, crumble after the
                // flood.
                return;
            }

            // Example: b at distance 4 gives a fresh neighbour distance 5.
            neigh.m_gridInfo.m_distToGround = b.m_gridInfo.m_distToGround + 1;
            neigh.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.DIST_PROCESSED;

            blocksToDistProcess.Add( neigh );
        }
    }

    /// <summary>
    /// Weighs a block once. Its weight is its type weight plus what it received. A piece block
    /// passes that weight to closer neighbours: sideways by the horizontal scalar, upward by the
    /// hanging scalar, downward in full. With nothing closer below, it takes the unsupported
    /// penalty.
    /// </summary>
    private void ProcessWeight( Block b, float scalar ) {
        if ( b.m_gridInfo.m_step >= Block.GridInfo.ProcessingStep.WEIGHT_PROCESSED ) {
            return;
        }
        b.m_gridInfo.m_structuralStrengthMultBonus = 0;

        int numSmallerNeigh = 0;
        int smallerNeighTot = 0;

        int midX = b.m_gridInfo.m_gridX;
        int midY = b.m_gridInfo.m_gridY;

        List<Block> sameDist = new List<Block>();

        OrganizeNeighbors( midX - 1, midY, b, sameDist, ref numSmallerNeigh, ref smallerNeighTot );
        OrganizeNeighbors( midX + 1, midY, b, sameDist, ref numSmallerNeigh, ref smallerNeighTot );
        OrganizeNeighbors( midX, midY - 1, b, sameDist, ref numSmallerNeigh, ref smallerNeighTot );
        OrganizeNeighbors( midX, midY + 1, b, sameDist, ref numSmallerNeigh, ref smallerNeighTot );

        // Received weight is consumed into the block's own weight and cleared.
        b.m_gridInfo.m_weight = b.m_type.m_weight + b.m_gridInfo.m_weightFromNeighbors;
        b.m_gridInfo.m_weightFromNeighbors = 0;

        // Landscape blocks take weight but pass none on.
        if ( b.m_owningPiece != null ) {
            DistributeWeightToNeighbors( midX - 1, midY, b, numSmallerNeigh, smallerNeighTot, GameConfig.Instance.m_horizontalScalar * scalar );
            DistributeWeightToNeighbors( midX + 1, midY, b, numSmallerNeigh, smallerNeighTot, GameConfig.Instance.m_horizontalScalar * scalar );
            DistributeWeightToNeighbors( midX, midY + 1, b, numSmallerNeigh, smallerNeighTot, GameConfig.Instance.m_hangingScalar * scalar );
            // Row 0 counts as supported, because a target below the grid returns true.
            if ( !DistributeWeightToNeighbors( midX, midY - 1, b, numSmallerNeigh, smallerNeighTot, 1 ) ) {
                b.m_gridInfo.m_structuralStrengthMultBonus += b.m_type.m_unsupportedSupportNeg;
            }
        }

        // time to sink back to ground
        b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.WEIGHT_PROCESSED;
    }

    /// <summary>
    /// Sorts one neighbour of b. A neighbour closer to ground is counted and its distance added to
    /// the total, with a vertical support bonus when it lies below. An equal-distance neighbour
    /// goes into sameDist. For scaffolding, the ground below row 0 also gives the bonus.
    /// </summary>
    private void OrganizeNeighbors( int x, int y, Block b, List<Block> sameDist, ref int numSmallerNeighbors, ref int smallerNeighborTot ) {
        if ( x < 0 || x >= m_gridSizeX ) {
            return;
        }
        // Only the cell below row 0 gives y < 0; scaffolding there gets the vertical bonus.
        if ( y < 0 ) {
            if ( b.m_type.m_type == BlockType.eBlockType.SCAFFOLDING ) {
                b.m_gridInfo.m_structuralStrengthMultBonus += b.m_type.m_vertSupportBonus;
            }
            return;
        }
        if ( y >= m_gridSizeY ) {
            return;
        }
        if ( m_grid[x, y] == null ) {
            return;
        }

        // int.CompareTo gives -1, 0 or 1 here. 1 means the neighbour is closer to ground, -1 means
        // farther and is ignored.
        switch ( b.m_gridInfo.m_distToGround.CompareTo( m_grid[x, y].m_gridInfo.m_distToGround ) ) {
            case -1:
                // impossible?
                return;
            case 1:
                ++numSmallerNeighbors;
                smallerNeighborTot += m_grid[x, y].m_gridInfo.m_distToGround;

                if ( y < b.m_gridInfo.m_gridY ) {
                    b.m_gridInfo.m_structuralStrengthMultBonus += b.m_type.m_vertSupportBonus;
                }
                break;
            default:
                if ( sameDist != null ) {
                    sameDist.Add( m_grid[x, y] );
                }
                break;
        }
    }
    /// <summary>
    /// Passes part of b's weight to the neighbour at (x, y) when it is strictly closer to ground.
    /// The share is the neighbour's distance over the total distance of b's closer neighbours. With
    /// closer neighbours at 3 and 1, the first takes 0.75 and the second 0.25 of weight times
    /// scalar. It returns false when nothing was passed.
    /// </summary>
    private bool DistributeWeightToNeighbors( int x, int y, Block b, int numSmallerNeighbors, int smallerNeighborsTotalDist, float scalar ) {
        if ( x < 0 || x >= m_gridSizeX ) {
            return false;
        }
        // Below the grid counts as support though no weight is passed.
        if ( y < 0 ) {
            return true;  // since we're recalcing support, go through the motion with affecting support if applicable
        }

        if ( y >= m_gridSizeY ) {
            return false;
        }
        // Empty cells and neighbours at the same or a greater distance take nothing.
        if ( m_grid[x, y] == null || b.m_gridInfo.m_distToGround <= m_grid[x, y].m_gridInfo.m_distToGround ) {
            return false;
        }

        // When every closer neighbour is at distance 0 the total is 0, and each one takes the full
        // weight times scalar.
        float frac = smallerNeighborsTotalDist > 0 ? m_grid[x, y].m_gridInfo.m_distToGround / (float) smallerNeighborsTotalDist : 1;
        m_grid[x, y].m_gridInfo.m_weightFromNeighbors += b.Weight * frac * scalar;
        return true;
    }

    /// <summary>
    /// Counts separate groups of landscape blocks of type THRONE, joined only through each other,
    /// and returns that count minus one. Three separate groups give 2.
    /// </summary>
    public int CountRiversToSpan() {
        List<Block> blocksToDistProcess = new List<Block>();

        m_liveBlocks.RemoveMatchPredicate(IsNotLiveBlock);

        // initialize all non-throne, non-blockPiece parts 
        for ( int i = 0; i < m_liveBlocks.Count; ++i ) {
            Block b = m_liveBlocks[i];
            // Only these blocks start unvisited; every other block is marked visited, so the flood
            // never enters it.
            if ( b.m_owningPiece == null && b.m_type.m_type == BlockType.eBlockType.THRONE ) {
                blocksToDistProcess.Add( b );
                b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.UNMARKED;
            }
            else {
                b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED;
            }
        }

        // brute force flood fill to have count all entities that do not 
        Stack<Block> depthStack = new Stack<Block>();

        int numCastleEntities = 0;
        // Each block still unvisited here starts a new group.
        for ( int i = 0; i < blocksToDistProcess.Count; ++i ) {
            Block b = blocksToDistProcess[i];
            if ( b.m_gridInfo.m_step >= Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED ) {
                continue;
            }
            depthStack.Push( b );

            while ( depthStack.Count > 0 ) {
                b = depthStack.Pop();

                b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED;

                int x = b.m_gridInfo.m_gridX;
                int y = b.m_gridInfo.m_gridY;
                
                PushNeighborForCastleGroup( x, y - 1, b, depthStack, CountLandscape.LANDSCAPE_ONLY );
                PushNeighborForCastleGroup( x - 1, y, b, depthStack, CountLandscape.LANDSCAPE_ONLY );
                PushNeighborForCastleGroup( x + 1, y, b, depthStack, CountLandscape.LANDSCAPE_ONLY );
                PushNeighborForCastleGroup( x, y + 1, b, depthStack, CountLandscape.LANDSCAPE_ONLY );
            }

            ++numCastleEntities;
        }

        // One group needs no crossing, hence the - 1.
        return numCastleEntities - 1;
    }

    // might need to track some goals...
    public int CountRiversSpanned( int riversToSpan ) {
        // Repeats the group count, but castle piece blocks may now join landscape groups. It
        // returns riversToSpan minus groups plus 1. With riversToSpan 2 (three groups) and a
        // castle joining two of them, two groups remain, giving 2 - 2 + 1 = 1.
        List<Block> blocksToDistProcess = new List<Block>();

        m_liveBlocks.RemoveMatchPredicate(IsNotLiveBlock);

        // initialize all non-throne, non-blockPiece parts 
        for ( int i = 0; i < m_liveBlocks.Count; ++i ) {
            Block b = m_liveBlocks[i];
            // Seeds are the THRONE-type landscape blocks and the castle's piece blocks; all other
            // blocks are marked visited.
            if ( ( b.m_owningPiece == null && b.m_type.m_type == BlockType.eBlockType.THRONE ) ||
                ( b.m_owningPiece != null && b.IsCastlePart ) ) {
                blocksToDistProcess.Add( b );
                b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.UNMARKED;
            } else {
                b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED;
            }
        }

        // brute force flood fill to have count all entities that do not 
        Stack<Block> depthStack = new Stack<Block>();

        int numCastleEntities = 0;
        for ( int i = 0; i < blocksToDistProcess.Count; ++i ) {
            Block b = blocksToDistProcess[i];
            if ( b.m_gridInfo.m_step >= Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED ) {
                continue;
            }
            depthStack.Push( b );

            while ( depthStack.Count > 0 ) {
                b = depthStack.Pop();

                b.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.CASTLE_GROUP_PROCESSED;

                int x = b.m_gridInfo.m_gridX;
                int y = b.m_gridInfo.m_gridY;

                PushNeighborForCastleGroup( x, y - 1, b, depthStack, CountLandscape.LANDSCAPE_AND_SCORED_CASTLE );
                PushNeighborForCastleGroup( x - 1, y, b, depthStack, CountLandscape.LANDSCAPE_AND_SCORED_CASTLE );
                PushNeighborForCastleGroup( x + 1, y, b, depthStack, CountLandscape.LANDSCAPE_AND_SCORED_CASTLE );
                PushNeighborForCastleGroup( x, y + 1, b, depthStack, CountLandscape.LANDSCAPE_AND_SCORED_CASTLE );
            }

            ++numCastleEntities;
        }

        // When the castle joins all groups, this returns riversToSpan.
        return riversToSpan - numCastleEntities + 1;
    }

    /// <summary>
    /// Starting from every water cell, floods through water and empty cells and collects the blocks
    /// it meets that belong to non-throne pieces. Owners with a block array go to pieces, and
    /// blocks whose owner has none go to preplacedBlocks.
    /// </summary>
    public void PiecesSpanningRivers( out IndexedHashSet<BlockPiece> pieces, out List<Block> preplacedBlocks ) {
        pieces = new IndexedHashSet<BlockPiece>();
        preplacedBlocks = new List<Block>();
        Stack<Vector2> depthStack = new Stack<Vector2>();
        // Shared by every flood, so a cell reached from one water cell is never walked again from
        // another.
        bool[,] processedGround = new bool[m_gridSizeX, m_gridSizeY];

        for ( int y = 0; y < m_gridSizeY; ++y ) {
            for ( int x = 0; x < m_gridSizeX; ++x ) {
                if ( processedGround[x, y] ) {
                    continue;
                }

                Block startB = GetBlockAt( x, y );
                // Only water starts a flood; empty cells are entered only from a flood already
                // running.
                if ( startB != null && startB.m_type.m_type == BlockType.eBlockType.WATER ) {
                    depthStack.Push( new Vector2( x, y ) );
                    while ( depthStack.Count > 0 ) {
                        Vector2 checkV = depthStack.Pop();
                        int X = Mathf.RoundToInt( checkV.x );
                        int Y = Mathf.RoundToInt( checkV.y );

                        if ( X < 0 || X >= m_gridSizeX || Y < 0 || Y >= m_gridSizeY || processedGround[X, Y] ) {
                            continue;
                        }

                        processedGround[X, Y] = true;
                        startB = GetBlockAt( X, Y );
                        if ( startB != null ) {
                            // A piece block is recorded and ends the flood at that cell; landscape
                            // blocks other than water also end it.
                            if ( startB.m_owningPiece != null && startB.m_type.m_type != BlockType.eBlockType.THRONE ) {
                                // Owners without a block array are listed by block rather than
                                // added to the piece set.
                                if ( startB.m_owningPiece.m_blocks != null ) {
                                    pieces.Add( startB.m_owningPiece );
                                } else {
                                    preplacedBlocks.Add( startB );
                                }
                            } else if ( startB.m_type.m_type == BlockType.eBlockType.WATER ) {
                                // Water continues the flood in all four directions.
                                depthStack.Push( new Vector2( X - 1, Y ) );
                                depthStack.Push( new Vector2( X + 1, Y ) );
                                depthStack.Push( new Vector2( X, Y - 1 ) );
                                depthStack.Push( new Vector2( X, Y + 1 ) );
                            }
                        } else {
                            // Empty cells continue the flood as well.
                            depthStack.Push( new Vector2( X - 1, Y ) );
                            depthStack.Push( new Vector2( X + 1, Y ) );
                            depthStack.Push( new Vector2( X, Y - 1 ) );
                            depthStack.Push( new Vector2( X, Y + 1 ) );
                        }
                    }
                }
            }
        }
    }

    public List<Block> GetCastleBlocksCopy() {
        return new List<Block>( m_liveBlocksLargestGroup );
    }

    public List<Vector2> GetCrackedLocations() {
        List<Vector2> ret = new List<Vector2>();
        for ( int x = 0; x < m_gridSizeX; ++x ) {
            for ( int y = 0; y < m_gridSizeY; ++y ) {
                if ( m_grid[x, y] != null && m_grid[x, y].m_gridInfo.IsCracked ) {
                    ret.Add( new Vector2( x, y ) );
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Finds empty regions enclosed by the castle. Each region is flood-filled, and its cells are
    /// kept when it touches a castle block and never the grid's edge. Each kept cell is returned as
    /// (x, y, hole index).
    /// </summary>
    public List<Vector3> GetHoleLocations() {
        bool[,] holeProcessing = new bool[m_gridSizeX, m_gridSizeY];
        for ( int x = 0; x < m_gridSizeX; ++x ) {
            for ( int y = 0; y < m_gridSizeY; ++y ) {
                holeProcessing[x, y] = false;
            }
        }

        List<Vector3> ret = new List<Vector3>();

        Stack<Vector2> gridCheck = new Stack<Vector2>();

        // Index of the next kept hole, stored in z so cells of one hole can be grouped.
        int unique = 0;
        for ( int x = 0; x < m_gridSizeX; ++x ) {
            for ( int y = 0; y < m_gridSizeY; ++y ) {
                if ( holeProcessing[x, y] ) {
                    continue;
                }
                holeProcessing[x, y] = true;
                if ( m_grid[x, y] != null ) {
                    continue;
                }

                // Cells of the region being filled; they are kept only if the region turns out to
                // be a hole.
                List<Vector3> holes = new List<Vector3>();
                // 0 means nothing seen yet, 1 means a castle block was touched, 2 means the edge
                // was reached. Once 2, it stays 2; once 1, only the edge replaces it.
                int atLeast1Processed = 0;

                Vector2 holeCheckP;
                gridCheck.Push( new Vector2( x, y ) );
                while ( gridCheck.Count > 0 ) {
                    holeCheckP = gridCheck.Pop();

                    holes.Add( new Vector3( holeCheckP.x, holeCheckP.y, unique ) );

                    int gridX = Mathf.RoundToInt( holeCheckP.x );
                    int gridY = Mathf.RoundToInt( holeCheckP.y );

                    int curHoleCheck = PushNeighborForHoleCheck( gridX - 1, gridY, holeProcessing, gridCheck );
                    // Repeated for each of the four sides with the same rule.
                    if ( atLeast1Processed == 0 || curHoleCheck == 2 ) {
                        atLeast1Processed = curHoleCheck;
                    }

                    curHoleCheck = PushNeighborForHoleCheck( gridX + 1, gridY, holeProcessing, gridCheck );
                    if ( atLeast1Processed == 0 || curHoleCheck == 2 ) {
                        atLeast1Processed = curHoleCheck;
                    }

                    curHoleCheck = PushNeighborForHoleCheck( gridX, gridY - 1, holeProcessing, gridCheck );
                    if ( atLeast1Processed == 0 || curHoleCheck == 2 ) {
                        atLeast1Processed = curHoleCheck;
                    }

                    curHoleCheck = PushNeighborForHoleCheck( gridX, gridY + 1, holeProcessing, gridCheck );
                    if ( atLeast1Processed == 0 || curHoleCheck == 2 ) {
                        atLeast1Processed = curHoleCheck;
                    }
                }

                // if it had at least 1 castle member, then it's a hole
                if ( atLeast1Processed == 1 ) {
                    ret.AddRange( holes );
                    ++unique;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Inspects one neighbour for the hole fill. It returns 2 outside the grid, 1 for a castle
    /// block and 0 otherwise, and pushes the cell only when it is empty and was not visited before.
    /// </summary>
    private int PushNeighborForHoleCheck( int x, int y, bool[,] holeProcessing, Stack<Vector2> gridCheck ) {
        if ( x < 0 || x >= m_gridSizeX || y < 0 || y >= m_gridSizeY ) {
            return 2;
        }

        // The cell is marked visited before the castle test, so castle blocks are seen but never
        // expanded.
        bool wasProcessed = holeProcessing[x, y];
        holeProcessing[x, y] = true;

        Block b = m_grid[x, y];
        if ( b != null && b.IsCastlePart ) {
            return 1;
        }
        // A cell visited earlier is not pushed again.
        if ( wasProcessed ) {
            return 0;
        }

        // Non-castle blocks are neither pushed nor reported, so they only stop the fill.
        if ( m_grid[x, y] == null ) {
            gridCheck.Push( new Vector2( x, y ) );
        }

        return 0;
    }

    /// <summary>
    /// Returns cell hashes for every castle block plus every enclosed hole cell, so a filled
    /// outline counts as solid.
    /// </summary>
    public HashSet<int> CastleFilledHashes() {
        HashSet<int> filledCastle = new HashSet<int>();
        m_liveBlocks.RemoveMatchPredicate(IsNotLiveBlock);

        for ( int i = 0; i < m_liveBlocks.Count; ++i ) {
            Block b = m_liveBlocks[i];
            if ( b.IsCastlePart ) {
                // Hash is x + y * width: with 20 columns, cell (3, 2) gives 43, the same layout as
                // the landscape map.
                int thisHash = b.m_gridInfo.m_gridX + ( b.m_gridInfo.m_gridY * m_gridSizeX );
                filledCastle.Add( thisHash );
            }
        }

        // The hole cells, hashed the same way, are added to the set.
        List<Vector3> holes = GetHoleLocations();
        for ( int hi = 0; hi < holes.Count; ++hi ) {
            int thisHash = Mathf.RoundToInt( holes[hi].x ) + ( Mathf.RoundToInt( holes[hi].y ) * m_gridSizeX );
            filledCastle.Add( thisHash );
        }
        return filledCastle;
    }

    /// <summary>
    /// Scans each column from the top down and returns a parapet spot one row above each allowed
    /// castle block found before the first intact block. z is a side flag: 1 when the left is open,
    /// 2 when the right is open, 3 for both.
    /// </summary>
    public List<Vector3> ParapetLocations() {
        List<Vector3> parapets = new List<Vector3>();

        for ( int x = 0; x < m_gridSizeX; ++x ) {
            // Crumbled blocks do not end the scan, so spots below them can still be found.
            for ( int ypos = m_gridSizeY - 1; ypos >= 0; --ypos ) {
                Block b = GetBlockAt( x, ypos );
                if ( b != null ) {
                    // Flags never take a parapet, and blocks with m_parapetAllowed unset are
                    // skipped.
                    if ( b.IsCastlePart && b.m_type.m_type != BlockType.eBlockType.FLAG && b.m_parapetAllowed ) {
                        Block xpos1B = GetBlockAt( x + 1, ypos );
                        Block xneg1B = GetBlockAt( x - 1, ypos );
                        // A side counts as open when it is off the grid or empty, or holds a flag
                        // or water.
                        int parapetFlag = 0;
                        if ( xneg1B == null || xneg1B.m_type.m_type == BlockType.eBlockType.FLAG || xneg1B.m_type.m_type == BlockType.eBlockType.WATER ) {
                            parapetFlag += 1;
                        }
                        if ( xpos1B == null || xpos1B.m_type.m_type == BlockType.eBlockType.FLAG || xpos1B.m_type.m_type == BlockType.eBlockType.WATER ) {
                            parapetFlag += 2;
                        }

                        // Example: a castle block at (4, 9) open only on its left gives (4, 10,
                        // 1).
                        parapets.Add( new Vector3( x, ypos + 1, parapetFlag ) );
                    }
                    // Setting ypos to 0 makes the loop's decrement end this column's scan.
                    if ( !b.IsCrumbled ) {
                        // we hit a block that wasn't part of a piece yet, stop handling this column
                        ypos = 0;
                    } else {
                        // it is crumbled and part of a former castle
                    }
                }
            }
        }
        return parapets;
    }

    /// <summary>
    /// Finds 2x2 squares of castle blocks in the throne's row and the row above, where no block
    /// belongs to a special or throne piece. It returns each square's lower-left cell.
    /// </summary>
    public List<Vector2> ShieldLocations() {
        List<Vector2> shields = new List<Vector2>();

        Block[] blocks = new Block[4];

        // The throne cell is rounded to whole grid indices.
        int throneX = Mathf.RoundToInt( m_throneGridXY.x );
        int throneY = Mathf.RoundToInt( m_throneGridXY.y );

        // x to the right of throne...
        for ( int x = throneX + 1; x < m_gridSizeX; ++x ) {
            // The right scan starts one column past the throne's column. Squares reaching past the
            // right edge get null blocks and fail.
            blocks[0] = GetBlockAt( x, throneY );
            blocks[1] = GetBlockAt( x + 1, throneY );
            blocks[2] = GetBlockAt( x + 1, throneY + 1 );
            blocks[3] = GetBlockAt( x, throneY + 1 );

            bool validSpawn = true;
            for ( int i = 0; i < 4; ++i ) {
                Block b = blocks[i];
                // Every one of the four cells must pass, or the square is rejected.
                if ( b == null || !b.IsCastlePart || ( b.m_owningPiece != null && ( b.m_owningPiece is SpecialPiece || b.m_owningPiece is ThronePiece ) ) ) {
                    validSpawn = false;
                    break;
                }
            }

            if ( validSpawn ) {
                shields.Add( new Vector2( x, throneY ) );
                // Skips the square's second column, so accepted squares never overlap.
                ++x;
            }
        }

        // The left scan starts three columns left of the throne column, so a square there covers
        // columns throneX - 3 and throneX - 2. With the throne at column 10 the first square
        // tested is 7 and 8.
        for ( int x = throneX - 3; x >= 0; --x ) {
            blocks[0] = GetBlockAt( x, throneY );
            blocks[1] = GetBlockAt( x + 1, throneY );
            blocks[2] = GetBlockAt( x + 1, throneY + 1 );
            blocks[3] = GetBlockAt( x, throneY + 1 );

            bool validSpawn = true;
            for ( int i = 0; i < 4; ++i ) {
                Block b = blocks[i];
                if ( b == null || !b.IsCastlePart || ( b.m_owningPiece != null && ( b.m_owningPiece is SpecialPiece || b.m_owningPiece is ThronePiece ) ) ) {
                    validSpawn = false;
                    break;
                }
            }

            if ( validSpawn ) {
                shields.Add( new Vector2( x, throneY ) );
                // Mirror of the right scan's skip, moving leftward.
                --x;
            }
        }

        return shields;
    }
    #endregion Functions
}
#endregion BlockManager
