using UnityEngine;

/// <summary>
/// Block type holds no data, but uses components that do.
/// The way to make a custom block type:
/// Set: the general variables (and SFX)
/// Add: Custom block components. These are things like 'explodeifwatered', 
/// 'boosttweakers', and so on. These are components that are added on
/// top of all default ones, and act like hooks for certain block/bp actions.
/// </summary>
public class BlockType : MonoBehaviour
{
	public enum eBlockType
	{
		GROUND,
		STONE,
		IRON,
		WOOD,
		WATER,
		FLAG,
		SUPPORT,
		SCAFFOLDING,
		EMPTY,
		THRONE = GROUND
	}
	
	// General variables.
	public GameObject m_grabSFX;
	public GameObject m_rotateSFX;
	public GameObject m_shatterSFX;
	public GameObject m_crackSFX;
	public GameObject m_placeSFX;
	public eBlockType m_type;
	public float m_weight;
	public float m_supportMaxWeight;
	/// <summary>
	/// Defaults for cracking and support. The support bonus and penalty are used outside this
	/// class.
	/// </summary>
	public int m_maxCracks = 3;
	public float m_maxCrackTimer = 10.0f;
	public float m_vertSupportBonus = 0.5f;
	public float m_unsupportedSupportNeg = -0.3f;
	
	/// <summary>
	/// Called when a piece enters, the 'execute' happens after this.
	/// </summary>
	public void OnPieceEntered(BlockPiece bp)
	{
		// Only a DestroyPieceEntered component on the same object reacts. Without one, entering
		// does nothing here.
		DestroyPieceEntered l_destroyPiece = GetComponent<DestroyPieceEntered>();
		if (l_destroyPiece != null)
		{
			l_destroyPiece.OnPieceEntered(bp);	
		}
	}
	
	/// <summary>
	/// Modifies the weights after they are given to individual blocks.
	/// </summary>
	public void PostWeightDistribution(BlockPiece bp)
	{
		// Even distribution runs before neighbour reduction, so neighbours are reduced after this
		// piece's weights are already equalised.
		EvenWeightDist l_evenDist = GetComponent<EvenWeightDist>();
		if (l_evenDist != null)
		{
			l_evenDist.PostWeightDistribution(bp);
		}
		
		ReduceNeighborWeight l_neighborDist = GetComponent<ReduceNeighborWeight>();
		if (l_neighborDist != null)
		{
			l_neighborDist.PostWeightDistribution(bp);
		}
	}
}
