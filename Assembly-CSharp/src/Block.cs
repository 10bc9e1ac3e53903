using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Block : MonoBehaviour, IComparable<Block>
{
    public struct GridInfo
    {
        public enum ProcessingStep
        {
            UNMARKED,				// We tend to set all members of the grid as "unmarked" as we process
            DIST_PROCESSED,			// We mark as "dist" processed on our path for the shortest distance to ground
            WEIGHT_PROCESSED,		// When we sum weight from the blocks above us
            CASTLE_GROUP_PROCESSED, // When this castle is processed for being a disconnected chunk that should fall
            CRUMBLED,				// If a castle falls (after a little delay) or the betting time is up, we crumble
        }

        public Block    m_block;
        public int      m_gridX;
        public int      m_gridY;

        public bool     IsCracked {get {return m_crackedTimer >= 0f;}}
        public int      m_crackedCounter;
        public float    m_crackedTimer;

        public float        m_courtesyCrackWeight;

        /// <summary>
        /// True once the weight exceeds the active limit, which is the courtesy weight if one is
        /// set, else the max supported weight.
        /// </summary>
        public bool		WillCrumble
        {
            get
            {
                // A positive courtesy weight replaces the max supported weight as the crumble
                // limit. Zero or negative means the normal limit applies.
                if ( m_courtesyCrackWeight > 0f )
                {
                    if ( m_weight > m_courtesyCrackWeight )
                        return true;
                    else
                        return false;
                }
                else
                    return m_weight > m_block.GetMaxSupportedWeight();
            }
        }

        public float m_weight;
        public float m_structuralStrengthMultBonus;

        public float m_weightFromNeighbors;
        public int m_distToGround;
        public ProcessingStep m_step;
        public int m_blockGroup;
        public int m_numPaths;

        public void CheckWeight( bool addCracks )
        {
            if ( m_block.m_owningPiece != null )
            {
                float maxWeight = m_block.GetMaxSupportedWeight();
                float percentWeight = maxWeight < 0f ? 0f : (m_weight/maxWeight);
                // the number of shades comes from GameConfig
				float numColors = Singleton<GameConfig>.Instance.m_numShadesOfRed+1;
                // Quantises the load ratio into numShades+1 steps so the tint changes in bands.
                // With 4 shades (5 steps), a ratio of 0.47 becomes floor(2.35)/5 = 0.4. A negative
                // max weight gives a ratio of 0, so the block stays white.
                percentWeight = Mathf.Floor( percentWeight * numColors )/numColors;

                if ( m_block.m_sprite != null )
                    m_block.m_sprite.color = Color.Lerp( Color.white, Color.red, percentWeight );

                if ( maxWeight > 0f && m_weight > (maxWeight * Singleton<GameConfig>.Instance.m_crackOnPercLeft) )
                {
                    // The courtesy weight is recalculated only when the block is not yet cracked,
                    // or when cracks aren't being added, or when no positive courtesy weight is
                    // set. While it is cracked, a recorded overload therefore stays put and
                    // WillCrumble compares against it instead of the real limit.
                    if ( !IsCracked || !addCracks || m_courtesyCrackWeight <= 0f )
                    {
                        // If the block is already overloaded when it cracks, the current weight
                        // becomes its one-time allowance, so it only crumbles if the load grows
                        // further. Otherwise -1 sends WillCrumble back to the normal max weight.
                        if ( m_weight > maxWeight )
                            m_courtesyCrackWeight = m_weight;
                        else
                            m_courtesyCrackWeight = -1f;
                    }

                    if ( !IsCracked )
                        m_block.Crack();
                }
                else if ( IsCracked )
                {
                    // The load has dropped below the crack threshold, so the allowance is cleared
                    // along with the crack.
                    m_courtesyCrackWeight = 0f;
                    m_block.UnCrack();
                }
            }
        }
    }

	public const int kKillTriggerLayer = 9;
	public const float kForceRangeY = 1f;
	public const float kForceRangeX = .2f;

    public BlockType.eBlockType[] m_allowedConnectionTypes;
	[HideInInspector]
	public bool[] m_allowConnection;
	public GameObject m_overrideImpactVFX;
	public GameObject m_overrideImpactSFX;
	public UISprite m_boostSprite;
    BoostContext.eBoostType m_boostType;
        BoostContext.eBoostType m_visualBoostType;
    
    public UISprite m_castlePartSprite;
    Color _bgColor = Color.blue;
    float _bgRamp = 0f;

    public bool m_parapetAllowed = true;

    float mincrackedSpeed = 3f;
    float maxcrackedSpeed = 12f;

	public BoostContext.eBoostType BoostType
    {
        set
        {
            m_boostType = value;
            VisualBoostType = value;
        }
        get
        {
            return m_boostType;
        }
    }
    public BoostContext.eBoostType VisualBoostType
    {
        set
        {
            m_visualBoostType = value;
            
            if ( m_boostSprite != null )
            {
				// An unknown boost type, such as INVALID, gets no registry entry, so the overlay
				// is hidden.
				Boost b = SingletonResource<BoostRegistry>.Instance.GetBoost( value );
				if ( b != null )
				{
					m_boostSprite.enabled = true;
					m_boostSprite.spriteName = b.m_visualOverlaySprite;
				}
				else
				{
					m_boostSprite.enabled = false;
				}
            }
        }
        get
        {
            return m_visualBoostType;
        }
    }

    public bool IsCastlePart
    {
        set
        {
            // only want to bother updating our local transform if it could have an effect
            // ...otherwise let the parent grid drive the orientation
            if ( m_castlePartSprite != null && value != m_castlePartSprite.gameObject.activeSelf )
                m_castlePartSprite.gameObject.SetActive( value );
        }
        get
        {
            return ( m_castlePartSprite != null && m_castlePartSprite.gameObject.activeSelf );
        }
    }

	void SetColor()
    {
        if ( m_castlePartSprite != null )
        {
            Color c = _bgColor;
            // BgCycle brightens all three channels equally around the base colour.
            c.r += _bgRamp;
            c.g += _bgRamp;
            c.b += _bgRamp;
            m_castlePartSprite.color = c;
        }
    }

    public Color BgColor
    {
        set
        {
            _bgColor = value;
            SetColor();
        }
        get
        {
            return _bgColor;
        }
    }
    
    public float BgCycle
    {
        set
        {
            _bgRamp = value;
            SetColor();
        }
    }
    
	public bool[] GetRotatedConnections()
	{
		// An empty array means "connects on every side", so it is returned as is. Blocks with no
		// owning piece are not rotated.
		if ( m_owningPiece == null || m_allowConnection.Length == 0 )
		{
			return m_allowConnection;
		}
		else
		{
			bool[] r = new bool[4];

            // We used to use rotation.z, since we were only doing 2D grids.  But, when bosses want to change
            // the orientation of the grid, we need to accomodate being on a cylinder or something.
            Quaternion invertedRot = Quaternion.Inverse( m_owningPiece.transform.rotation );
            // Counts whole quarter turns of the inverse piece rotation, e.g. 270 degrees gives 3.
            // Angles that aren't multiples of 90 are truncated by the integer division.
            int count = Mathf.RoundToInt( invertedRot.eulerAngles.z )/90;
			for ( int i = 0; i < 4; i++ )
			{
				// Shifts the four side flags by the number of quarter turns, so index i reads the
				// flag that now faces side i in grid space.
				r[i] = m_allowConnection[ (i+count)%4 ];
			}
			return r;
		}
	}

	public bool CanConnectTo( Block b )
	{
		// Blocks in the same piece always connect, without any type or side checks.
		if ( m_owningPiece == b.m_owningPiece )
			return true;
		bool[] myRotatedConns = GetRotatedConnections();
		bool[] otherRotatedConns = b.GetRotatedConnections();

		int myX = this.m_gridInfo.m_gridX;
		int myY = this.m_gridInfo.m_gridY;
		int otherX = b.m_gridInfo.m_gridX;
		int otherY = b.m_gridInfo.m_gridY;

		// This assumes that the array is going to be way smaller for the optimization
		// Is this a good assumption?  If m_allowedConnectionTypes is empty, everyone can connect
		if ( m_allowedConnectionTypes.Length > 0 )
		{
			bool found = false;
			for ( int i = 0; i < m_allowedConnectionTypes.Length; i++ )
			{
				if ( b.m_type.m_type == m_allowedConnectionTypes[i] )
				{
					found = true;
					break;
				}
			}

			// so if this block doesn't allow you to connect, no good
			if ( !found )
				return false;
		}

		if ( b.m_allowedConnectionTypes.Length > 0 )
		{
			bool found = false;
			for ( int i = 0; i < b.m_allowedConnectionTypes.Length; i++ )
			{
				if ( m_type.m_type == b.m_allowedConnectionTypes[i] )
				{
					found = true;
					break;
				}
			}
			
			// so if this block doesn't allow you to connect, no good
			if ( !found )
				return false;
		}

		// I am assuming that no one allows diagonal connections
		// since they haven't been placed in the scene yet, I can't assume the rotations based
		// on where they have been defined in the editor
		// each one must individually take into account rotations
		if ( myY == otherY )
		{
			if ( myX == otherX-1 )
				return ((myRotatedConns.Length == 0 || myRotatedConns[0]) && (otherRotatedConns.Length == 0 || otherRotatedConns[2]));
			else if ( myX == otherX+1 )
				return ((myRotatedConns.Length == 0 || myRotatedConns[2]) && (otherRotatedConns.Length == 0 || otherRotatedConns[0]) );
		}
		else if ( myX == otherX )
		{
			if ( myY == otherY-1 )
				return ((myRotatedConns.Length == 0 || myRotatedConns[1]) && (otherRotatedConns.Length == 0 || otherRotatedConns[3]));
			else if ( myY == otherY+1 )
				return ((myRotatedConns.Length == 0 || myRotatedConns[3]) && (otherRotatedConns.Length == 0 || otherRotatedConns[1]));
		}
		
		return false;
	}

		public bool IsCrumbled
		{
			get
			{
				return m_gridInfo.m_step == GridInfo.ProcessingStep.CRUMBLED;
			}
		}

		public float Weight
		{
			get
			{
				return m_gridInfo.m_weight;
			}
		}

    public float GetMaxSupportedWeight()
    {
        // A 0.5 strength bonus multiplies the base weight by 1.5. A REINFORCE boost adds base *
        // multiplier on top, so it is not scaled by the strength bonus.
        float ans = m_type.m_supportMaxWeight * (1f + m_gridInfo.m_structuralStrengthMultBonus);
        if ( BoostType == BoostContext.eBoostType.REINFORCE )
        {
            Reinforce b = SingletonResource<BoostRegistry>.Instance.GetBoost( BoostContext.eBoostType.REINFORCE ) as Reinforce;
            if ( b != null )
                ans += m_type.m_supportMaxWeight * b.m_bonusWeightMultiplier;
        }
        
        return ans;
    }
    
    public string[] m_brokenSpriteNames;
	public UISprite m_sprite;
	public UISprite m_brokenSprite;
    public GameObject m_dustFX, m_crumbleFX;
	public Collider m_killCollider;

		public BlockType	m_type;
		public BlockPiece	m_owningPiece;

	public GridInfo m_gridInfo;

	void Awake()
	{
		m_gridInfo.m_block = this;
		// A block starts by carrying its own unit weight. The -1 values mean "not cracked" for
		// IsCracked.
		m_gridInfo.m_weight = 1f;
		m_gridInfo.m_crackedCounter = -1;
		m_gridInfo.m_crackedTimer = -1f;
			if ( m_killCollider != null )
			{
				m_killCollider.enabled = false;
			}

        IsCastlePart = false;
	}

	void Start()
	{
		VisualBoostType = BoostContext.eBoostType.INVALID;
		float blockSize = MonoSingleton<BlockManager>.Instance.m_blockSize;
		float depth = 1f;
		switch (m_type.m_type)
		{
		case BlockType.eBlockType.GROUND:
		case BlockType.eBlockType.WATER:
			// Ground and water blocks are five times deeper than the others.
			depth = 5f;
			break;
		}
		transform.localScale = new Vector3(blockSize, blockSize, depth);
        
		if ( m_sprite == null )
			m_sprite = GetComponentInChildren<UISprite>();
	}

	public void ActivateBlock()
	{
		MonoSingleton<BlockManager>.Instance.AddBlock( this );
        
        if ( m_boostSprite != null )
            m_boostSprite.cachedTransform.rotation = Quaternion.identity;
	}
    
    public void UnCrack()
    {
        if ( m_brokenSprite != null )
            m_brokenSprite.enabled = false;
        m_gridInfo.m_crackedCounter = -1;
        m_gridInfo.m_crackedTimer = -1f;
    }

    public void Crack()
    {
		if(!m_gridInfo.IsCracked)
		{
			if(m_brokenSprite != null)
			{
				m_brokenSprite.enabled = true;
				m_brokenSprite.spriteName = m_brokenSpriteNames[UnityEngine.Random.Range(0, m_brokenSpriteNames.Length)];
			}
			MonoSingleton<BlockManager>.Instance.AddCracked( this );
			m_gridInfo.m_crackedTimer = 0f;
			SpawnCrackedFX();
		}
    }
    
    void SpawnCrackedFX()
    {
        if ( m_dustFX != null )
            Instantiate( m_dustFX, transform.position, Quaternion.identity );
        if ( m_type.m_crackSFX != null )
        {
			SFXCountCap.TrySpawnSFX(m_type.m_crackSFX, transform.position, Quaternion.identity);
        }
    }

    public Vector3 GetRotatedPos()
    {
        Transform parent = transform.parent;
        return parent.localRotation * transform.localPosition + parent.localPosition;
    }
	public void Crumble()
	{
		IsCastlePart = false;

		if ( m_sprite != null )
		{
			m_sprite.color = Color.white;
		}

				// We add a cap to the number of shatters we process at a given time
				// We probably want to do this in a better way, where we either clean up crumblies
				// better, or we just tally the total number of blocks that will crumble and then cap it
				// before we even shatter piece to avoid doing one block at a time
				if ( m_owningPiece.IsCrumbling )
					return;

		if ( m_owningPiece.m_bNoBreakup )
		{
			m_owningPiece.CrumbleWhole( true );
			return;
		}

		// do our orphaned check here to get rid of any fragmenty pieces before we start breaking everything up
				if ( m_owningPiece.CheckOrphaned() )
				{
					m_owningPiece.CrumbleWhole( true );
					return;
				}

		// A crumble that repeats after the whole-piece checks stops here, before the square is
		// cleared a second time.
		if ( m_gridInfo.m_step == GridInfo.ProcessingStep.CRUMBLED )
			return;

				// we need to tell our owning piece to cache our transforms, or we'll do knock-down physics when we still have
				// a chance to be part of one piece that is still being considered for orphan-status
				m_owningPiece.Invalidate();

		MonoSingleton<BlockManager>.Instance.ClearSquare( m_gridInfo.m_gridX, m_gridInfo.m_gridY, true );

		PhysCrumble();

		m_gridInfo.m_step = GridInfo.ProcessingStep.CRUMBLED;

        // try to make sure the block was destroyed if the broken castle was cleaned up
        Invoke( "Destroy", 5f );
	}

	public void PhysCrumble()
	{
		// An existing Rigidbody means the physics crumble already ran, so a second one is never
		// added.
		if ( rigidbody )
			return;

		// Enable this so we can shake baddies off
				if ( m_killCollider != null )
				{
					m_killCollider.enabled = true;
				}

				// the A* pathfinding doesn't like moving objects at 0,0,0, so move 'em
				transform.parent = m_owningPiece.transform.parent;
		gameObject.AddComponent<Rigidbody>();

		// A small random impulse, at most 0.2 sideways and 1 vertically, so the debris scatters.
		rigidbody.AddForce( UnityEngine.Random.Range( -kForceRangeX, kForceRangeX ), UnityEngine.Random.Range(-kForceRangeY, kForceRangeY), 0f, ForceMode.Impulse );
	}

	void OnTriggerEnter( Collider other )
	{
        if ( IsDestroying )
            return;
            
		// The kill trigger is reported to the parent Block of the collider that entered, not to
		// this block.
		if ( other != null && other.gameObject != this.gameObject && other.gameObject.layer == kKillTriggerLayer )
		{
			// ok, we got hit by the kill trigger, must be a crumbly
			// assume parent is the castle block
			if ( other.transform.parent != null )
			{
				Block b = other.transform.parent.GetComponent<Block>();
				if ( b != null && b.m_owningPiece != null )
				{
					b.TriggerEntered();
				}
			}
		}
	}

	public void TriggerEntered( bool shatter = true )
	{
		// Only the first shattering block in a piece plays the shatter sound.
		if ( shatter && !m_owningPiece.PlayedShatterSFX )
		{
			m_owningPiece.PlayedShatterSFX = true;
					Instantiate( m_type.m_shatterSFX, transform.position, Quaternion.identity );
		}
		// If no blocks of the piece remain, the piece is removed after a 1 second delay. This block,
		// going now, is not one of them.
		IsDestroying = true;
		if ( !m_owningPiece.CheckBlocksExist() )
			m_owningPiece.DestroyMe( 1f );

		StartCoroutine( DestroyMe() );

		if ( shatter && m_crumbleFX != null )
			Instantiate( m_crumbleFX, transform.position, Quaternion.identity );
	}

	public void Destroy()
	{
        IsDestroying = true;
		if ( m_owningPiece != null && !m_owningPiece.CheckBlocksExist() )
			m_owningPiece.DestroyMe( 1f );

		Destroy( gameObject );
	}

    public bool IsDestroying { private set; get; }
    
	IEnumerator DestroyMe()
	{
		IsDestroying = true;
        // Waits one frame so IsDestroying is visible to trigger callbacks before the object goes
        // away.
        yield return 0;
		Destroy( gameObject );
	}
	
	public int CompareTo( Block other )
	{
		// Sorts by descending distance to ground, so blocks farther from the ground come first. A
		// null side counts as int.MinValue.
		int myDist = this == null ? int.MinValue : m_gridInfo.m_distToGround;
		int otherDist = other == null ? int.MinValue : other.m_gridInfo.m_distToGround;
		return otherDist.CompareTo(myDist);
	}
}
