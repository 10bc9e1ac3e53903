using UnityEngine;

/// <summary>
/// Extender.
/// Extends a piece by adding extender blocks onto it.
/// </summary>
public class Extender : MonoBehaviour
{
	public Block m_blockExtend;
	public int m_maxExtend = 5;
	public GameObject m_extendFX;

	/// <summary>
	/// Called when the parent piece is placed.
	/// </summary>
	/// <param name='bp'>
	/// The Piece that was just placed.
	/// </param>
	public void OnPiecePlaced(BlockPiece bp)
	{
		// The effect is optional and spawns at the piece position.
		if (m_extendFX != null)
		{
			GameObject.Instantiate(m_extendFX, bp.transform.position, Quaternion.identity);
		}
		
		// Extends the piece using extender blocks, up to m_maxExtend of them.
		bp.Extend(m_blockExtend, m_maxExtend);
	}
}
