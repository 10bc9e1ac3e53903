/*
 * Drives one multi-cell falling piece on the BlockManager grid, from spawn until it locks or
 * crumbles. Awake gives it a random quarter-turn, recenters its cell layout and builds one Block
 * per cell. ActivatePiece snaps it to the grid, registers it and starts DROPPING. Each frame
 * Update moves it down and calls UpdateGridForAllBlocks, which checks every rotated cell with
 * CheckSpace and rewrites the piece's grid cells only when all of them fit. A failed move locks
 * the piece, or loses the level on a blocked spawn; CrumbleWhole clears its cells and hands it to
 * physics. m_blocks and m_blockInst are parallel arrays indexed together.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(JALVANEXResetable))]
public class BlockPiece : MonoBehaviour, JALVANEXNotifyReset
{
    /// <summary>
    /// One cell of the piece's layout: its prefab, where null falls back to m_defaultBlock in
    /// CreateBlocks, and its cell coordinates in the piece's own unrotated frame. The coordinates
    /// are relative to the pivot once CreateBlocks has recentered them.
    /// </summary>
    [Serializable]
    public class BlockInfo
    {
        public Block m_block;
        public int m_x;
        public int m_y;

        /// <summary>
        /// Rotates the cell around a pivot given in cells, then rounds back to whole cells. For a
        /// 2x2 piece the offset is (-0.5,-0.5): cell (0,0) becomes (0.5,0.5), a 90 degree turn
        /// about z gives (-0.5,0.5), and adding the offset back gives (-1,0). Rounding removes
        /// float error from the rotation. The results mean something only relative to another cell
        /// rotated the same way.
        /// </summary>
        public void GetRotatedXY(Vector2 offset, Quaternion rot, out int x, out int y)
        {
            Vector3 newP = Vector3.zero;
            newP.x = m_x - offset.x;
            newP.y = m_y - offset.y;

            newP = (rot * newP) + new Vector3(offset.x, offset.y);

            x = Mathf.RoundToInt(newP.x);
            y = Mathf.RoundToInt(newP.y);
        }
    }

    public const int kKillTriggerLayer = 9;

    public LocalizedString m_blockName;
    public LocalizedString m_blockDesc;
    [HideInInspector]
    public UIAtlas m_atlas;
    [HideInInspector]
    public string m_pieceSpriteName = string.Empty;
    [HideInInspector]
    public string m_highlightSpriteName = string.Empty;
    /// <summary>
    /// CheckForAdjacentBlocks reads this: with BLOCK_GHOST it looks for neighbours even when none
    /// of the piece's blocks is on the grid.
    /// </summary>
    public BoostContext.eBoostType m_connectedBoost;

    public int m_score;

    /// <summary>
    /// Prefab for any cell whose BlockInfo has no block of its own.
    /// </summary>
    public Block m_defaultBlock;
    public GameObject m_onSetPieceFX;
    /// <summary>
    /// Live instance of m_onSetPieceFX. It is kept so the effect is spawned at most once and can be
    /// stopped by SpecialPieceFX, Invalidate or OnDestroy.
    /// </summary>
    private GameObject m_onSetPieceFXInst;
    public BlockInfo[] m_blocks;

    /// <summary>
    /// Bounding rect of m_blocks in cells, recomputed by ShrinkBounds. Its width and height set the
    /// rotation pivot and the per-cell texture slices.
    /// </summary>
    [HideInInspector]
    public Rect m_pieceRect;

    // If true, expects a list of sprites w/ at 4 different rotations with consistent naming
    // names should be m_pieceSpriteName+"_0", m_pieceSpriteName+"_90", etc.
    public bool m_bHasRotatedSprites = false;
    public bool m_bNoBreakup = false;
    /// <summary>
    /// Update acts on these states: IDLE does nothing, DROPPING falls, and WAITING pauses between
    /// one-cell snaps. LOCKED and CRUMBLING are end states set by LockPiece and CrumbleWhole.
    /// </summary>
    public enum eBlockState
    {
        UNDELIVERED,
        IDLE,
        DROPPING,
        WAITING,
        LOCKED,
        CRUMBLING,
    };
    /// <summary>
    /// Random ranges for PhysCrumble: the x impulse comes from plus or minus kForceRangeX, the y
    /// impulse from plus or minus kForceRangeY, and the torque from plus or minus kTorque. At zero,
    /// kForceRangeY gives no vertical push.
    /// </summary>
    public const float kForceRangeY = 0.0f;
    public const float kForceRangeX = 0.2f;
    public const float kTorque = 0.0001f;

    /// <summary>
    /// With rotated sprites the unrotated name carries the _0 suffix, which matches the name
    /// CreateBlocks assigns.
    /// </summary>
    public virtual string GetSpriteName() 
    {
        return m_pieceSpriteName + (m_bHasRotatedSprites ? "_0" : string.Empty);
    }

    public Transform m_toUnscale;

    /// <summary>
    /// Time of the last successful grid update. Starting at float.MaxValue makes TimeSinceLastMove
    /// hugely negative until the piece first moves.
    /// </summary>
    protected float m_lastMovedTimeStamp = float.MaxValue;

    /// <summary>
    /// Stays true until the first Update that is not in IDLE, because the IDLE case returns before
    /// the flag is cleared. Update reads it to tell a spawn with no room from an ordinary landing.
    /// </summary>
    private bool bTEMPFirstMove = true;

    /// <summary>
    /// Local position of the cell grid origin rather than the transform pivot: the getter removes
    /// RotationOffset and the setter adds it back. For a 2x2 piece with 32-unit blocks the offset
    /// is (-16,-16), so setting (64,64) puts the transform at (48,48). ClampToGrid and the drop
    /// code work in this adjusted space.
    /// </summary>
    public Vector3 AdjLocalPosition
    {
        set { transform.localPosition = value + RotationOffset; }

        get { return transform.localPosition - RotationOffset; }
    }

    public virtual string BlockStringID
    {
        get { return m_pieceSpriteName; }
    }

    public int Score
    {
        // An invalidated piece, for example one that crumbled, scores a quarter, rounded: 12 gives
        // 3.
        get { return IsValid ? m_score : Mathf.RoundToInt(m_score * 0.25f); }
    }

    public virtual bool CanRotate
    {
        get { return true; }
    }

    public bool IsCrumbling { get { return m_state == eBlockState.CRUMBLING; } }
    public bool IsLocked { get { return m_state == eBlockState.LOCKED; } }

    /// <summary>
    /// The setter only switches between IDLE and DROPPING. From any other state it does nothing, so
    /// it cannot wake a waiting, locked or crumbling piece.
    /// </summary>
    public bool IsDropping
    {
        get { return m_state == eBlockState.DROPPING; }
        set
        {
            if (value)
            {
                if (m_state == eBlockState.IDLE) m_state = eBlockState.DROPPING;
            }
            else
            {
                if (m_state == eBlockState.DROPPING) m_state = eBlockState.IDLE;
            }
        }
    }

    public eBlockState State
    {
        get { return m_state; }
    }

    public float TimeSinceLastMove
    {
        get 
        {
            // Reads 0 for a locked piece. Otherwise it gives the seconds since the last successful
            // UpdateGridForAllBlocks or HackForceStick.
            return m_state == eBlockState.LOCKED ? 0 : (Time.timeSinceLevelLoad - m_lastMovedTimeStamp);
        }
    }

    /// <summary>
    /// True if any live block is flagged as a castle part; CrumbleWhole clears the flag on every
    /// block.
    /// </summary>
    public bool IsCastlePart { get
        {
            for (int i = 0; i < m_blockInst.Length; ++i)
            {
                if (m_blockInst[i] != null && m_blockInst[i].IsCastlePart)
                    return true;
            }
            return false;
        }}

    /// <summary>
    /// Set by CheckForUnsafePlacement when the piece cannot take its cells, and cleared by the next
    /// successful UpdateGridForAllBlocks. LockPiece crumbles a piece that is still flagged.
    /// </summary>
    public bool IsUnsafePlacement { get; protected set; }

    /// <summary>
    /// True from Awake until Invalidate. While it is false, Score is quartered and SpecialPieceFX
    /// will not start effects.
    /// </summary>
    public bool IsValid { get; private set; }

    public Vector3 RotationOffset
    {
        get
        {
            // Pivot offset in cells, scaled to world units by the block size.
            Vector2 inBlocks = GetRotationOffsetInBlocks * BlockManager.Instance.m_blockSize;
            return new Vector3(inBlocks.x, inBlocks.y);
        }
    }

    /// <summary>
    /// Pivot offset in cells. It is (-0.5,-0.5) when both width and height are even, so a 2x2 or
    /// 4x2 piece turns about the shared corner of its central cells. Otherwise it is zero and the
    /// piece turns about a cell center; a 3x2 piece gives 1+0, which is not zero. Once computed,
    /// each read calls ShrinkBounds and recomputes only if the bounds changed. The first read uses
    /// m_pieceRect as it stands.
    /// </summary>
    public Vector2 GetRotationOffsetInBlocks
    {
        get
        {
            if (m_rotateOffsetComputed == false || ShrinkBounds())
            {
                m_rotateOffsetComputed = true;
                m_rotationOffset = Vector2.zero;

                // if even*even
                if (m_pieceRect.width % 2.0f + m_pieceRect.height % 2.0f == 0.0f)
                {
                    m_rotationOffset.x -= 0.5f;
                    m_rotationOffset.y -= 0.5f;
                }
            }
            return m_rotationOffset;
        }
    }

    /// <summary>
    /// Cache for GetRotationOffsetInBlocks; it is valid while the flag is set and m_pieceRect is
    /// unchanged.
    /// </summary>
    bool m_rotateOffsetComputed = false;
    Vector2 m_rotationOffset;

    /// <summary>
    /// Set once DestroyMe(float) schedules destruction, so later calls do not schedule it again.
    /// </summary>
    bool m_isDestroying;

    /// <summary>
    /// Live Block for each entry of m_blocks, at the same index. It is filled by CreateBlocks,
    /// grown by Extend, or replaced by AddPreplacedBlocks.
    /// </summary>
    protected Block[] m_blockInst;
    protected eBlockState m_state = eBlockState.IDLE;
    /// <summary>
    /// While DROPPING this is the distance fallen toward the next cell; while WAITING it is scaled
    /// seconds. It is reset at each switch.
    /// </summary>
    protected float m_counter = 0;

    /// <summary>
    /// The rotation is one of 0, 90, 180 or 270 degrees about z, because Random.Range with ints
    /// excludes 4. The blocks must exist before SetPositions lays them out around the pivot.
    /// </summary>
    void Awake()
    {
        if (transform.parent == null)
            transform.parent = BlockManager.Instance.m_playPanel.transform;
        transform.localScale = Vector3.one;
        transform.localRotation = Quaternion.Euler(0, 0, 90 * UnityEngine.Random.Range(0, 4));

        CreateBlocks();
        // This second GetRotationOffsetInBlocks read also calls ShrinkBounds, which refreshes
        // m_pieceRect after CreateBlocks recentered the cells.
        if (m_blocks != null)
            SetPositions(BlockManager.Instance.m_blockSize, GetRotationOffsetInBlocks);

        IsValid = true;
    }

    private bool m_bCrumbling = false;

    /// <summary>
    /// A reset destroys the piece at once, without the delay or the m_isDestroying flag of
    /// DestroyMe(float).
    /// </summary>
    public void OnReset() 
    {
        DestroyMe();
    }

    /// <summary>
    /// Marks the piece as no longer worth full score and stops its set-piece effect. The SFX is
    /// left to SpecialPieceFX(false) or OnDestroy.
    /// </summary>
    public void Invalidate()
    {
        IsValid = false;
        if (m_onSetPieceFXInst != null)
        {
            JALVANEXGlobalVFXContainer.StopGlobalVFX(m_onSetPieceFXInst);
            m_onSetPieceFXInst = null;
        }
    }

    /// <summary>
    /// Only IDLE or UNDELIVERED pieces are expected; any other state is logged, but the piece is
    /// activated anyway. The adjusted position is snapped to the grid first, so dropping starts on
    /// a cell boundary. It returns itself so callers can chain.
    /// </summary>
    public BlockPiece ActivatePiece()
    {
        if ((m_state != eBlockState.IDLE) && (m_state != eBlockState.UNDELIVERED))
        {
            Debug.LogError("Something has gone wrong w/ state for blockpiece " + name + ". state is: " + m_state.ToString());
        }
        int x, y;
        AdjLocalPosition = BlockManager.Instance.ClampToGrid(AdjLocalPosition, out x, out y);
        m_state = eBlockState.DROPPING;
        BlockManager.Instance.AddActivePiece(this);

        return this;
    }

    /// <summary>
    /// Reapplies each block's texture slice from m_pieceRect as Awake refreshed it. A piece that
    /// spawned turned then swaps to the rotated sprite names. The loop indexes m_blockInst by the
    /// length of m_blocks, so both arrays must be the same length.
    /// </summary>
    public virtual void Start()
    {
        m_counter = 0;
        // adjust any scaling for any blocks here
        for (int i = 0; i < m_blocks.Length; ++i)
        {
            Block block = m_blockInst[i];
            BlockSprite sprite = block.GetComponentInChildren<BlockSprite>();

            float width = m_pieceRect.width;
            float height = m_pieceRect.height;

            if ((sprite != null) && (m_atlas != null) && (m_pieceSpriteName != string.Empty))
            {
                sprite.atlas = m_atlas;
                sprite.spriteName = m_pieceSpriteName;

                if (m_bHasRotatedSprites)
                    sprite.spriteName += "_0";

                // Each block shows one cell-sized slice of the piece texture, and the y term
                // counts rows down from the top edge. In a rect with x -1, yMax 1, width 3 and
                // height 2, cell (0,-1) gets x (0+1)/3 = 1/3 and y (1+1-1)/2 = 1/2.
                sprite.m_subUV.x = (m_blocks[i].m_x - m_pieceRect.x) / width;
                sprite.m_subUV.y = (m_pieceRect.yMax - m_blocks[i].m_y - 1) / height;
                sprite.m_subUV.width = 1.0f / width;
                sprite.m_subUV.height = 1.0f / height;
            }
        }

        if (transform.localRotation != Quaternion.identity)
        {
            NotifyRotated();
        }
    }

    public Block GetBlockAt(int index)
    {
        // Returns null past the end instead of throwing.
        if (index < m_blockInst.Length)
        {
            return m_blockInst[index];
        }
        return null;
    }

    /// <summary>
    /// Recomputes m_pieceRect as the cell bounds of m_blocks, with each cell spanning [x, x+1). The
    /// rect starts as a zero rect, so the origin is always inside it: a lone cell at (2,3) gives
    /// xMin 0, xMax 3, yMin 0 and yMax 4. It returns true only when the rect changed, which makes
    /// GetRotationOffsetInBlocks recompute.
    /// </summary>
    public bool ShrinkBounds()
    {
        if (m_blocks == null)
            return false;

        Rect newRect = new Rect();
        for (int i = 0; i < m_blocks.Length; ++i)
        {
            newRect.xMin = Mathf.Min(m_blocks[i].m_x, newRect.xMin);
            newRect.xMax = Mathf.Max(m_blocks[i].m_x + 1, newRect.xMax);
            newRect.yMin = Mathf.Min(m_blocks[i].m_y, newRect.yMin);
            newRect.yMax = Mathf.Max(m_blocks[i].m_y + 1, newRect.yMax);
        }

        if (newRect != m_pieceRect)
        {
            m_pieceRect = newRect;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Grows the piece along its current up direction. For each block it walks up to maxExtend
    /// cells, adding a newPrefab block in every empty grid cell until it hits an occupied one. New
    /// blocks go straight into the grid and are activated. Their infos sit right after the block
    /// they grew from, which keeps m_blocks and m_blockInst aligned.
    /// </summary>
    public void Extend(Block newPrefab, int maxExtend)
    {
        // Local up, turned into grid directions. At 90 degrees it is about (-1,0), and the
        // rounding below absorbs the float error.
        Vector2 mNorm = transform.localRotation * Vector3.up;

        bool bChanged = false;

        float blockSize = BlockManager.Instance.m_blockSize;
        List<BlockInfo> newBlockInfo = new List<BlockInfo>();
        List<Block> newBlocks = new List<Block>();

        int scorableCounter = m_blockInst.Length;
        // Captured before any cells are added and reused for the final layout, so existing blocks
        // keep their positions.
        Vector2 rotationOffset = GetRotationOffsetInBlocks;
        for (int i = 0; i < m_blockInst.Length; i++)
        {
            Block blk = m_blockInst[i];
            newBlockInfo.Add(m_blocks[i]);
            newBlocks.Add(m_blockInst[i]);

            // go up along mNorm until we hit an occupied square ... if unoccupied, then add it
            for (int step = 1; step <= maxExtend; step++)
            {
                int tempX = Mathf.RoundToInt(blk.m_gridInfo.m_gridX + mNorm.x*step);
                int tempY = Mathf.RoundToInt(blk.m_gridInfo.m_gridY + mNorm.y*step);

                Block bl = BlockManager.Instance.GetBlockAt(tempX, tempY);
                if (bl == null)
                {
                    BlockInfo info = new BlockInfo();
                    info.m_x = m_blocks[i].m_x;
                    // In the piece's own frame, up is always +y whatever the rotation, so the new
                    // info sits step cells above its source.
                    info.m_y = m_blocks[i].m_y + step;
                    info.m_block = newPrefab;
                    bChanged = true;
                    newBlockInfo.Add(info);

                    GameObject blockObj = Instantiate(newPrefab.gameObject) as GameObject;
                    if (JALVANEXMiscTools.IsQABuild())
                    {
                        blockObj.name += scorableCounter.ToString("D2");
                    }
                    blockObj.transform.parent = transform;
                    Block bb = blockObj.GetComponent<Block>();
                    bb.m_owningPiece = this;
                    bb.m_gridInfo.m_gridX = tempX;
                    bb.m_gridInfo.m_gridY = tempY;
                    // Registered at once, so a later block in this loop that walks into the same
                    // cell stops there.
                    BlockManager.Instance.SetSquare(bb);

                    BlockSprite sprite = blockObj.GetComponentInChildren<BlockSprite>();

                    float width = m_pieceRect.width;
                    float height = m_pieceRect.height;

                    if ((sprite != null) && (m_atlas != null) && (m_pieceSpriteName != string.Empty))
                    {
                        sprite.atlas = m_atlas;
                        sprite.spriteName = m_pieceSpriteName;

                        if (m_bHasRotatedSprites)
                            sprite.spriteName += "_0";

                        // Extension blocks show the whole texture rather than a slice, and their
                        // outline sprite is switched to fxt_outline, also showing the full
                        // texture.
                        sprite.m_subUV.x = 0;
                        sprite.m_subUV.y = 0;
                        sprite.m_subUV.width = 1.0f;
                        sprite.m_subUV.height = 1.0f;

                        BlockSprite castleSprite = bb.m_castlePartSprite as BlockSprite;
                        if (castleSprite != null)
                        {
                            castleSprite.spriteName = "fxt_outline";

                            castleSprite.m_subUV.x = 0;
                            castleSprite.m_subUV.y = 0;
                            castleSprite.m_subUV.width = 1.0f;
                            castleSprite.m_subUV.height = 1.0f;
                        }
                    }

                    // This position is overwritten by SetPositions below, which always runs once a
                    // block has been added.
                    bb.transform.localPosition = new Vector3(info.m_x * blockSize, info.m_y * blockSize, 0);
                    bb.transform.localRotation = Quaternion.identity;
                    bb.ActivateBlock();

                    newBlocks.Add(bb);
                    scorableCounter++;
                }
                else break;
            }
        }
        // The arrays and the layout are replaced only if at least one block was added.
        if (bChanged)
        {
            m_blockInst = newBlocks.ToArray();
            m_blocks = newBlockInfo.ToArray();

            SetPositions(blockSize, rotationOffset);
        }
    }

    /// <summary>
    /// Builds the block instances once: it does nothing when instances already exist or there is no
    /// layout. It first shifts the layout so the rect center, rounded down, sits at the origin.
    /// With x in 0..2 (center 1.5) the shift is 1, giving -1..1; with x in 0..1 (center 1) the
    /// result is -1..0. The shift edits m_blocks in place, so the guard at the top keeps it from
    /// being applied twice.
    /// </summary>
    protected void CreateBlocks()
    {
        if ((m_blockInst != null) && (m_blockInst.Length > 0))
            return;
        if (m_blocks == null)
            return;
        
        ShrinkBounds();
        for (int i = 0; i < m_blocks.Length; ++i)
        {
            m_blocks[i].m_x -= Mathf.FloorToInt(m_pieceRect.center.x);
            m_blocks[i].m_y -= Mathf.FloorToInt(m_pieceRect.center.y);
        }

        // This is the first read of the pivot. It uses the rect from before the shift, whose width
        // and height the shift does not change.
        Vector2 rotationOffset = GetRotationOffsetInBlocks;

        m_blockInst = new Block[m_blocks.Length];
        for (int i = 0; i < m_blocks.Length; ++i)
        {
            GameObject blockObj = ((m_blocks[i].m_block != null) ? Instantiate(m_blocks[i].m_block.gameObject) :
                                                                   Instantiate(m_defaultBlock.gameObject)) as GameObject;
			// QA builds add a two-digit index such as 03 to each object name, to tell blocks
			// apart.
			if(JALVANEXMiscTools.IsQABuild())
			{
				blockObj.name += i.ToString("D2");
			}
            blockObj.transform.parent = transform;
            blockObj.transform.localScale = Vector3.one;

            Block block = blockObj.GetComponent<Block>();
            block.m_owningPiece = this;
            m_blockInst[i] = block;

            BlockSprite sprite = blockObj.GetComponentInChildren<BlockSprite>();
            float width = m_pieceRect.width;
            float height = m_pieceRect.height;

            if ((sprite != null) && (m_atlas != null) && (m_pieceSpriteName != string.Empty))
            {
                sprite.atlas = m_atlas;

                float xOffset = m_blocks[i].m_x - m_pieceRect.x;
                float yOffset = (m_pieceRect.yMax - m_blocks[i].m_y - 1);
                sprite.m_subUV.x = xOffset / width;
                sprite.m_subUV.y = yOffset / height;
                sprite.m_subUV.width = 1.0f / width;
                sprite.m_subUV.height = 1.0f / height;

                if (m_bHasRotatedSprites)
                    sprite.spriteName = m_pieceSpriteName + "_0";
                else
                    sprite.spriteName = m_pieceSpriteName;


                BlockSprite castleSprite = block.m_castlePartSprite as BlockSprite;

                // The highlight sprite is scaled beyond its cell, so its slice is widened in
                // proportion and the whole texture spans the piece plus the overhang. The algebra
                // reduces to slice width scale.x/(width+scale.x-1) and x
                // xOffset/(width+scale.x-1). For a 3-wide piece with scale.x 1.2, each slice is
                // 0.375 wide and the cell at xOffset 1 starts at 0.3125. With scale 1 the slices
                // match the main sprite.
                if (m_highlightSpriteName != string.Empty && castleSprite != null)
                {
                    castleSprite.spriteName = m_highlightSpriteName;
                    
                    Vector3 scale = castleSprite.transform.localScale;
                    
                    float sumWidth = sprite.m_subUV.width * (width + scale.x - 1);
                    castleSprite.m_subUV.width = sprite.m_subUV.width * scale.x/sumWidth;
                    castleSprite.m_subUV.x = xOffset / (width * sumWidth);
                    
                    sumWidth = sprite.m_subUV.height * (height + scale.y - 1);
                    castleSprite.m_subUV.height = sprite.m_subUV.height * scale.y / sumWidth;
                    castleSprite.m_subUV.y = yOffset / (height * sumWidth);
                }
            }
        }
    }

    /// <summary>
    /// Turning the effect on needs a valid piece: it spawns the set-piece effect if none is live
    /// and plays the piece's SFX. Turning it off, or asking for on while invalid, stops the effect
    /// and removes the SFX.
    /// </summary>
    public void SpecialPieceFX(bool on)
    {
        if (on && IsValid)
        {
            if (m_onSetPieceFX != null && m_onSetPieceFXInst == null)
            {
                m_onSetPieceFXInst = JALVANEXGlobalVFXContainer.SpawnGlobalVFX(m_onSetPieceFX, transform.position, transform.rotation);
            }
            SingletonResource<BlockSFXManager>.Instance.PlaySFX(this);
        }
        else
        {
            if (m_onSetPieceFXInst != null)
            {
                JALVANEXGlobalVFXContainer.StopGlobalVFX(m_onSetPieceFXInst);
                m_onSetPieceFXInst = null;
            }
            SingletonResource<BlockSFXManager>.Instance.RemoveSFX(this);
        }
    }

    /// <summary>
    /// Lays out each block at (cell - offset) * blockSize in the piece's local space, unrotated.
    /// The blocks then sit symmetric about the transform pivot, so a quarter turn of the transform
    /// keeps them on cells. For a 2x2 layout with cells -1..0 and offset -0.5, the blocks sit at
    /// -0.5 and +0.5 block sizes. m_blockInst must be filled in step with m_blocks.
    /// </summary>
    private void SetPositions(float blockSize, Vector2 offset)
    {
        if(m_blocks == null)
        {
            return;
        }
        for (int i = 0; i < m_blocks.Length; ++i)
        {
            m_blockInst[i].transform.localPosition =
                new Vector3((m_blocks[i].m_x - offset.x) * blockSize, (m_blocks[i].m_y - offset.y) * blockSize, 0);
            m_blockInst[i].transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Releases the grid cells the piece's blocks still hold, leaving the blocks' own recorded
    /// coordinates as they are.
    /// </summary>
    public void ClearGridForAllBlocks()
    {
        BlockManager bm = BlockManager.Instance;
        for (int i = 0; i < m_blocks.Length; ++i)
        {
            Block block = m_blockInst[i];
            // The false flag is passed the same way as in UpdateGridForAllBlocks. CrumbleWhole
            // passes true. Only a cell the block holds is cleared: a piece never set on the grid
            // would otherwise clear the cell its blocks' default (0, 0) names.
            if (bm.GetBlockAt(block.m_gridInfo.m_gridX, block.m_gridInfo.m_gridY) == block)
            {
                bm.ClearSquare(block.m_gridInfo.m_gridX, block.m_gridInfo.m_gridY, false);
            }
        }
    }

    /// <summary>
    /// Tries to write the piece into the grid where it stands. If any cell is blocked, the piece is
    /// flagged unsafe and tinted red. A later successful UpdateGridForAllBlocks undoes both, while
    /// LockPiece crumbles a piece that is still flagged.
    /// </summary>
    public void CheckForUnsafePlacement()
    {
        if (m_state != eBlockState.IDLE)
        {
            Debug.LogWarning("Unexpected state in CheckForUnsafePlacement");
        }

        if (!UpdateGridForAllBlocks())
        {
            IsUnsafePlacement = true;
            for (int j = 0; j < m_blockInst.Length; ++j)
            {
                m_blockInst[j].m_sprite.color = Color.red;
            }
        }
    }

    /// <summary>
    /// Fits a placed piece onto the grid. It computes the grid box of the rotated cells, anchored
    /// at the cell block 0 snaps to, and returns if the box reaches below row 0. It then shifts the
    /// piece sideways inside the top boundaries and nudges it until UpdateGridForAllBlocks
    /// succeeds.
    /// </summary>
    public virtual void MoveToGrid()
    {
        // just check the 0th entry, as all of the rest will have the same offset
        // While we can check each component of o.localPosition, do this check first.
        Block bi = m_blockInst[0];
        Vector3 o = bi.GetRotatedPos();
        
        // Create a bounding box around the current piece. This must account for rotation.
        Rect box = new Rect();

        int x, y;
        BlockManager.Instance.ClampToGrid(o, out x, out y);

        box.xMax = x;
        box.xMin = x;
        box.yMax = y;
        box.yMin = y;

        int ox, oy;

        // Compute the bounding box extremes, taking rotation into account.
        Vector2 offset = GetRotationOffsetInBlocks;
        // Each cell's rotated offset is made relative to block 0. A cell rotating to (0,0), with
        // block 0 rotating to (-1,0) and anchored at x 5, lands at 5 + 0 - (-1) = 6.
        m_blocks[0].GetRotatedXY(offset, transform.rotation, out ox, out oy);

        for (int i = 1; i < m_blocks.Length; ++i)
        {
            int ix, iy;
            m_blocks[i].GetRotatedXY(offset, transform.rotation, out ix, out iy);
            ix += (x - ox);
            iy += (y - oy);

            box.xMin = Mathf.Min(ix, box.xMin);
            box.xMax = Mathf.Max(ix, box.xMax);

            box.yMin = Mathf.Min(iy, box.yMin);
            box.yMax = Mathf.Max(iy, box.yMax);
        }

        // We're AT the bottom, abort the move.
        if (box.yMin < 0)
            return;

        // Perform clamping, correcting for left and right overflow.
        BlockManager.GridParams g = BlockManager.Instance.SetupGrid();

        int minX, maxX;
        BlockManager.Instance.GetLandscapeBoundariesForTop(out minX, out maxX);

        // Shifts by the whole overflow in blocks: with minX 0, box.xMin -2 and 32-unit blocks, the
        // piece moves right 64.
        if (box.xMin < minX)
        {
            AdjLocalPosition += Vector3.right * BlockManager.Instance.m_blockSize * (minX - box.xMin);
        }
        else if (box.xMax > maxX)
        {
            AdjLocalPosition += Vector3.right * BlockManager.Instance.m_blockSize * (maxX - box.xMax);
        }

        // The box is not recomputed after the shift above, so every pass takes the same branch:
        // one block right, one block left, or, when the box was inside the bounds, one block up.
        // The loop runs until a fit is found.
        while (!UpdateGridForAllBlocks())
        {
            if (box.xMin < minX)
            {
                AdjLocalPosition += Vector3.right * BlockManager.Instance.m_blockSize;
            }
            else if (box.xMax > maxX)
            {
                AdjLocalPosition -= Vector3.right * BlockManager.Instance.m_blockSize;
            }
            else
            {
                AdjLocalPosition += Vector3.up * BlockManager.Instance.m_blockSize;
            }
        }
    }

    /// <summary>
    /// Moves the piece's grid registration to where the transform now is, all or nothing. Block 0's
    /// rotated position gives the anchor cell and the seam flag through CheckSpace. Every other
    /// cell is placed by its rotated offset from block 0 and checked with that flag. All cells are
    /// checked even after one fails, so every blocker is collected. On failure the grid is
    /// untouched; on success the old cells are cleared, the new ones set and the move time stamped.
    /// </summary>
    public bool UpdateGridForAllBlocks()
    {
        if ((m_blockInst == null) || (m_blockInst.Length == 0))
            CreateBlocks();

        BlockManager bm = BlockManager.Instance;

        int[] xs = new int[m_blocks.Length];
        int[] ys = new int[m_blocks.Length];

        // for each relative piece, get its absolute position
        int px, py;
        Block block = m_blockInst[0];
        Vector3 o = block.GetRotatedPos();
        bool isOnSeam = false;
        List<Block> badBlocks = new List<Block>();
        Block adjacentBlock = null;
        bool retVal = bm.CheckSpace(block, o, out xs[0], out ys[0], out isOnSeam, out adjacentBlock);
        if (!retVal && adjacentBlock != null)
        {
            badBlocks.Add(adjacentBlock);
        }

        Vector2 offset = GetRotationOffsetInBlocks;
        this.m_blocks[0].GetRotatedXY(offset, transform.rotation, out px, out py);

        for (int i = 1; i < m_blocks.Length; ++i)
        {
            m_blocks[i].GetRotatedXY(offset, transform.rotation, out xs[i], out ys[i]);

            xs[i] += xs[0] - px;
            ys[i] += ys[0] - py;

            adjacentBlock = null;

            bool blockFits = bm.CheckSpace(block, xs[i], ys[i], out adjacentBlock, isOnSeam);
            retVal = blockFits && retVal;
            if (!blockFits && adjacentBlock != null)
            {
                badBlocks.Add(adjacentBlock);
            }
        }

        if (retVal == false)
        {
            // The grabbed piece does not notify blockers. Otherwise each distinct blocker type is
            // told once, but only if every blocker's type has a DestroyPieceEntered component; a
            // type without one sets processed to null and no type is told. For blockers of types
            // A, A and B, all with the component, OnPieceEntered runs once on A and once on B.
            if ((BlockManager.Instance.GrabbedPiece != this) && badBlocks.Count > 0)
            {
                HashSet<BlockType> processed = new HashSet<BlockType>();
                for (int i = 0; i < badBlocks.Count; i++)
                {
                    block = badBlocks[i];
                    BlockType type = block.m_type;
                    if (type.GetComponent<DestroyPieceEntered>() == null)
                    {
                        processed = null;
                    }
                    else if (processed != null)
                    {
                        processed.Add(type);
                    }
                }
                if (processed != null)
                {
                    foreach (BlockType type in processed)
                    {
                        type.OnPieceEntered(this);
                    }
                }
            }

            return false;
        }

        // Success clears an earlier unsafe flag and its red tint.
        if (IsUnsafePlacement)
        {
            IsUnsafePlacement = false;
            for (int j = 0; j < m_blockInst.Length; ++j)
            {
                m_blockInst[j].m_sprite.color = Color.white;
            }
        }

        // All old cells are cleared before any new one is set. A piece moving one row down shares
        // cells with its old place, so clearing after setting would erase its new cells. A cell
        // that holds some other block is left alone, with a warning.
        for (int i = 0; i < m_blocks.Length; ++i)
        {
            block = m_blockInst[i];
            if (bm.GetBlockAt(block.m_gridInfo.m_gridX, block.m_gridInfo.m_gridY) != block)
            {
                Debug.LogWarning("WTF, trying to clear square but it's not myself?!");
            }
            else
            {
                bm.ClearSquare(block.m_gridInfo.m_gridX, block.m_gridInfo.m_gridY, false);
            }
        }
        for (int i = 0; i < m_blocks.Length; ++i)
        {
            block = m_blockInst[i];
            block.m_gridInfo.m_gridX = xs[i];
            block.m_gridInfo.m_gridY = ys[i];
            bm.SetSquare(block);
        }
        m_lastMovedTimeStamp = Time.timeSinceLevelLoad;
        return true;
    }

    /// <summary>
    /// Backdates the last move by 99 seconds, so TimeSinceLastMove reads at least 99 for a piece
    /// that is not locked.
    /// </summary>
    public void HackForceStick()
    {
        m_lastMovedTimeStamp = Time.timeSinceLevelLoad - 99f;
        
    }

    /// <summary>
    /// Every rotation is accepted.
    /// </summary>
    public bool ConfirmRotation()
    {
        return true;
    }

    /// <summary>
    /// True if the cell recorded by any of the piece's blocks holds a block, whether that block or
    /// another one.
    /// </summary>
    public bool HasBlockInGrid()
    {
        BlockManager bm = BlockManager.Instance;
        for (int i = 0; i < m_blocks.Length; ++i)
        {
            if (m_blockInst[i] != null)
            {
                int x = m_blockInst[i].m_gridInfo.m_gridX;
                int y = m_blockInst[i].m_gridInfo.m_gridY;
                if (bm.GetBlockAt(x, y) != null)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Collects the blocks in the four orthogonal neighbours of each of the piece's blocks that it
    /// may connect to. These are loose blocks with no owning piece, or blocks of another piece that
    /// is already locked, and only where CanConnectTo agrees. Unless the piece carries the
    /// BLOCK_GHOST boost, a piece with no block on the grid gets an empty set.
    /// </summary>
    public IndexedHashSet<Block> CheckForAdjacentBlocks()
    {
        BlockManager bm = BlockManager.Instance;
        IndexedHashSet<Block> blocks = new IndexedHashSet<Block>();
        if (m_connectedBoost != BoostContext.eBoostType.BLOCK_GHOST)
        {
            if (!HasBlockInGrid())
            {
                return blocks;
            }
        }
        for (int i = 0; i < m_blocks.Length; ++i)
        {
            if (m_blockInst[i] != null)
            {
                int x = m_blockInst[i].m_gridInfo.m_gridX;
                int y = m_blockInst[i].m_gridInfo.m_gridY;

                Block block = bm.GetBlockAt(x + 1, y);
                if (block != null)
                {
                    if ((block.m_owningPiece == null) || ((block.m_owningPiece != this) && block.m_owningPiece.IsLocked))
                    {
                        if (block.CanConnectTo(m_blockInst[i]))
                            blocks.Add(block);
                    }
                }
                block = bm.GetBlockAt(x, y + 1);
                if (block != null)
                {
                    if ((block.m_owningPiece == null) || ((block.m_owningPiece != this) && block.m_owningPiece.IsLocked))
                    {
                        if (block.CanConnectTo(m_blockInst[i]))
                            blocks.Add(block);
                    }
                }
                block = bm.GetBlockAt(x - 1, y);
                if (block != null)
                {
                    if ((block.m_owningPiece == null) || ((block.m_owningPiece != this) && block.m_owningPiece.IsLocked))
                    {
                        if (block.CanConnectTo(m_blockInst[i]))
                            blocks.Add(block);
                    }
                }
                block = bm.GetBlockAt(x, y - 1);
                if (block != null)
                {
                    if ((block.m_owningPiece == null) || ((block.m_owningPiece != this) && block.m_owningPiece.IsLocked))
                    {
                        if (block.CanConnectTo(m_blockInst[i]))
                            blocks.Add(block);
                    }
                }
            }
        }
        return blocks;
    }

    /// <summary>
    /// Breaks the piece apart once; later calls do nothing once it is CRUMBLING. It invalidates the
    /// piece, then resets each block's tint and castle flag and enables its kill collider. Each
    /// block's cell is cleared with the true flag, the block is marked CRUMBLED and its sprite
    /// depth rises by 4. The piece moves 20 units along -z and BlockManager is told it is gone. By
    /// default PhysCrumble then throws it with a random sideways impulse.
    /// </summary>
    public virtual void CrumbleWhole(bool physCrumble = true)
    {
        if (IsCrumbling == false)
        {
            Invalidate();
            BlockManager bm = BlockManager.Instance;
            for (int i = 0; i < m_blockInst.Length; ++i)
            {
                Block block = m_blockInst[i];
                if (block != null)
                {
                    if (block.m_sprite != null)
                    {
                        block.m_sprite.color = Color.white;
                    }

                    block.IsCastlePart = false;

                    if (block.m_killCollider != null)
                    {
                        block.m_killCollider.enabled = true;
                    }
                    bm.ClearSquare(block.m_gridInfo.m_gridX, block.m_gridInfo.m_gridY, true);
                    block.m_gridInfo.m_step = Block.GridInfo.ProcessingStep.CRUMBLED;
                    block.m_sprite.depth += 4;
                }
            }

            transform.localPosition += Vector3.back * 20;
            
            m_state = eBlockState.CRUMBLING;
            BlockManager.Instance.NotifyPieceDestroyed(this);
            if (physCrumble)
            {
                PhysCrumble(UnityEngine.Random.Range(-kForceRangeX, kForceRangeX));
            }
            
        }
    }

    /// <summary>
    /// Adds a Rigidbody and pushes it with a sideways impulse of xForce, a vertical impulse drawn
    /// from kForceRangeY and a small random torque about z. A piece that already has a Rigidbody is
    /// left alone, so it is launched at most once.
    /// </summary>
    public void PhysCrumble(float xForce)
    {
        if (rigidbody)
            return;
        gameObject.AddComponent<Rigidbody>();
        rigidbody.AddForce(new Vector3(xForce,
                UnityEngine.Random.Range(-BlockPiece.kForceRangeY, BlockPiece.kForceRangeY), 0), ForceMode.Impulse);
        rigidbody.AddTorque(Vector3.forward * UnityEngine.Random.Range(-BlockPiece.kTorque, BlockPiece.kTorque), ForceMode.Force);
    }

    /// <summary>
    /// Turns off each block's kill collider before scheduling destruction after s seconds.
    /// </summary>
    public void DisableKillCollidersAndDestroy(float s)
    {
        for(int i = 0; i < m_blocks.Length; i++)
        {
            Block block = m_blockInst[i];
            if(block != null)
            {
                if(block.m_killCollider != null)
                {
                    block.m_killCollider.enabled = false;
                }
            }
        }
        DestroyMe(s);
    }

    /// <summary>
    /// Schedules the parameterless DestroyMe by name after s seconds. The flag keeps a second call
    /// from scheduling it again.
    /// </summary>
    public void DestroyMe(float s)
    {
        if (!m_isDestroying)
        {
            m_isDestroying = true;
            Invoke("DestroyMe", s);
        }
    }

    void DestroyMe()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Removes the SFX only if the manager still exists, and kills any set-piece effect that is
    /// still live.
    /// </summary>
    void OnDestroy()
    {
        if (SingletonResource<BlockSFXManager>.Exists())
        {
            SingletonResource<BlockSFXManager>.Instance.RemoveSFX(this);
        }

        if (m_onSetPieceFXInst != null)
        {
            JALVANEXGlobalVFXContainer.KillGlobalVFX(m_onSetPieceFXInst);
            m_onSetPieceFXInst = null;
        }
    }

    /// <summary>
    /// Only the main sprite of each block is renamed; the texture slices stay as they are.
    /// </summary>
    public void NotifyRotated()
    {
        if (m_bHasRotatedSprites)
        {
            // The rotation is rounded to whole degrees to build the name, e.g. "_90" or "_270"; a
            // reading just below 360 names "_0".
            int zRot = Mathf.RoundToInt(transform.localRotation.eulerAngles.z) % 360;
            
            for (int i = 0; i < m_blocks.Length; i++)
            {
                if (m_blockInst[i] != null)
                {
                    m_blockInst[i].m_sprite.spriteName = m_pieceSpriteName + "_" + zRot;
                }
            }
        }
    }

    /// <summary>
    /// True when no live block has a ground distance other than int.MaxValue, which includes the
    /// case of no live blocks.
    /// </summary>
    public bool CheckOrphaned()
    {
        for (int i = 0; i < m_blockInst.Length; ++i)
        {
            // cannot be registered properly in the grid, we don't own an empty spot :(.
            if (m_blockInst[i] != null && m_blockInst[i].m_gridInfo.m_distToGround != int.MaxValue)
            {
                return false;
            }
        }
        return true;
    }

    public bool PlayedShatterSFX { get; set; }

    /// <summary>
    /// True while at least one block exists and is not being destroyed.
    /// </summary>
    public bool CheckBlocksExist()
    {
        for (int i = 0; i < m_blockInst.Length; ++i)
        {
            if (m_blockInst[i] != null && !m_blockInst[i].IsDestroying)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs the fall state machine while the component is enabled; LockPiece disables it. IDLE
    /// returns at once, before bTEMPFirstMove is cleared. LOCKED, CRUMBLING and UNDELIVERED have no
    /// case, so they only clear the flag.
    /// </summary>
    protected virtual void Update()
    {
        BlockManager bm = BlockManager.Instance;
        switch (m_state)
        {
            case eBlockState.IDLE:
                return;
            case eBlockState.DROPPING:
                {
                    Vector3 oldPos = AdjLocalPosition;
                    Vector3 newPos = oldPos;

                    // can come into this state w/ counter being full
                    float speed = (bm.m_mode == BlockManager.MoveMode.DRAG) ?
                        Singleton<GameConfig>.Instance.m_startingDropSpeedDrag :
                        Singleton<GameConfig>.Instance.m_startingDropSpeedOther;
                    
                    // Fall distance for this frame, scaled by the manager's accelerate factor.
                    float delta = speed * Time.deltaTime * bm.AccelerateDropFactor;
                    // The smooth fall moves at most half a block per sub-step, so it cannot pass
                    // over a cell.
                    float blockerSubDelta = bm.m_blockSize * 0.5f;

                    // The piece moves smoothly while the counter stays under one block, and always
                    // in DRAG mode. Otherwise the else branch snaps one cell: with 32-unit blocks,
                    // a counter of 28 and a delta of 6 give 34, so the snap runs.
                    if ((m_counter + delta) < bm.m_blockSize || bm.m_mode == BlockManager.MoveMode.DRAG)
                    {
                        m_counter += delta;
                        float subDelta;

                        // With 32-unit blocks and a delta of 40, the piece moves 16, 16 and then
                        // 8, checking the grid after each step.
                        while (delta > 0)
                        {
                            subDelta = Mathf.Min(blockerSubDelta, delta);
                            delta -= subDelta;

                            newPos.y -= subDelta;
                            AdjLocalPosition = newPos;

                            if (UpdateGridForAllBlocks() == false)
                            {
                                // A piece that fails on its first moving frame while still at or
                                // above the drop point has no room to spawn. The level is lost and
                                // logged with the current level number.
                                if (bTEMPFirstMove && transform.position.y >= bm.m_dropPoint.position.y)
                                {
                                    FailBase.ExternalLose();
                                    int level = SingletonResource<LevelsManager>.Instance.GetContext().CurrentLevel;
                                    JALVANEXAnalytics.LogEventWithParameters( "Game.FailCondition", new Dictionary<string, string>
                                    {
                                     { "level_" + level, "NoSpace" }
                                    }, false, false );
                                    return;
                                }
                                else
                                {
                                    // Steps back to the position from the start of the frame and
                                    // locks there.
                                    AdjLocalPosition = oldPos;
                                    LockPiece();

                                    return;
                                }

                            }
                        }
                    }
                    else
                    {
                        // Snap at most one cell down onto the grid, then pause in WAITING; where
                        // the cells are taken, step back and lock, as the smooth fall does.
                        newPos.y -= Mathf.Min(delta, bm.m_blockSize);
                        int gridX, gridY;
                        AdjLocalPosition = bm.ClampToGrid(newPos, out gridX, out gridY);
                        if (UpdateGridForAllBlocks() == false)
                        {
                            AdjLocalPosition = oldPos;
                            LockPiece();
                            return;
                        }
                        // The counter now times the pause instead of measuring distance.
                        m_state = eBlockState.WAITING;
                        m_counter = 0;
                    }
                }
                break;

            case eBlockState.WAITING:
                {
                    // Each frame adds at most 0.1 s, so a long hitch cannot skip the pause. After
                    // m_waitCounter is passed, the piece drops again.
                    m_counter += Mathf.Min(Time.deltaTime, 0.1f) * bm.AccelerateDropFactor;
                    if (m_counter > Singleton<GameConfig>.Instance.m_waitCounter)
                    {
                        m_counter = 0;
                        m_state = eBlockState.DROPPING;
                    }
                }
                break;
        }
        bTEMPFirstMove = false;
    }

    /// <summary>
    /// Runs once per piece. An unsafe piece crumbles instead of locking. A piece that locks
    /// activates its blocks and registers through BlockManager.SetPiece. Either way the component
    /// is disabled, which stops Update.
    /// </summary>
    public void LockPiece()
    {
        if (IsLocked == false)
        {
            if (IsUnsafePlacement)
                CrumbleWhole();

            if (IsCrumbling == false)
            {
                m_state = eBlockState.LOCKED;
                if (m_blocks != null)
                {
                    for (int i = 0; i < m_blockInst.Length; ++i)
                    {
                        m_blockInst[i].ActivateBlock();
                    }
                    
                    BlockManager.Instance.SetPiece(this);
                }
            }
            enabled = false;
        }
    }

    /// <summary>
    /// Adopts existing blocks as this piece's instances, taking ownership of them and parenting
    /// them; m_blocks is not changed.
    /// </summary>
    public void AddPreplacedBlocks( List<Block> blocks )
    {
        m_blockInst = blocks.ToArray();
        for ( int i = 0; i < m_blockInst.Length; ++i )
        {
            m_blockInst[i].m_owningPiece = this;
            m_blockInst[ i ].transform.parent = transform;
        }
    }

    /// <summary>
    /// Center of the rotated blocks' bounding box, in the parent's local space. Each block's local
    /// position is rotated by the piece's rotation, the midpoint of the box is taken and the piece
    /// position is added. With no live blocks, the box keeps its float.MaxValue and float.MinValue
    /// seeds and the result is not a finite position.
    /// </summary>
    public Vector3 LocalPieceCenter
    {
        get
        {
            Vector3 min = new Vector3( float.MaxValue, float.MaxValue, 0 );
            Vector3 max = new Vector3( float.MinValue, float.MinValue, 0 );

            Quaternion adjRotation = transform.localRotation;

            for ( int i = 0; i < m_blockInst.Length; ++i )
            {
                Block block = m_blockInst[ i ];
                if ( block != null )
                {
                    Vector3 pos = adjRotation * block.transform.localPosition;
                    if ( pos.x < min.x )
                        min.x = pos.x;
                    if ( pos.y < min.y )
                        min.y = pos.y;
                    if ( pos.x > max.x )
                        max.x = pos.x;
                    if ( pos.y > max.y )
                        max.y = pos.y;
                }
            }
            return transform.localPosition + Vector3.Lerp( min, max, 0.5f );
        }
    }
}
