using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Cycles random pieces through the delivery slot every m_switchDelay seconds, swapping in the next
/// one when a delivered piece is waiting.
/// </summary>
public class RandomBlockRoulette : MonoBehaviour {
	public GameObject			m_switchFX;
	public float				m_switchDelay;
	
	private int					m_index;					//Current index into pieces
	private List<BlockPiece> 	m_pieces;				//List of possible block pieces at the current TR zone
	
	private BlockPiece 		m_deliveryPiece;		//Current selected piece

	public IEnumerator Start() {
		m_pieces				= MonoSingleton<BlockManager>.Instance.GetPossiblePieces();
		// Start index is random so the cycle does not always begin with the same piece; an empty
		// piece list would make Random.Range return 0 and the indexing below fail.
		m_index					= Random.Range(0, m_pieces.Count);
		
		const float kZOffset 	= -0.1f;
		
		float blockSize = MonoSingleton<BlockManager>.Instance.m_blockSize;
		
		// Offsets by half a block so the roulette sits centred on the block's corner origin.
		transform.localPosition = new Vector3(-blockSize/2.0f, -blockSize/2.0f,kZOffset);

		while(true) {
			bool isDelivered 	= false;
			if (m_deliveryPiece != null) {
				//Delivered (WAITING is a falling piece's pause between steps outside drag mode)
				if (m_deliveryPiece.State == BlockPiece.eBlockState.IDLE || m_deliveryPiece.State == BlockPiece.eBlockState.DROPPING || m_deliveryPiece.State == BlockPiece.eBlockState.WAITING)	{
					isDelivered = true;
				}
				//Unused by player
				else if (m_deliveryPiece.State >= BlockPiece.eBlockState.LOCKED) {
					gameObject.SetActive(false);
					break;
				}
				//Used current in hand(just destroy)
				else {
					Destroy(m_deliveryPiece.gameObject);
				}
			}
			
			//Instantiate a new block(if not delivered or falling)
			if(!isDelivered || m_deliveryPiece.State != BlockPiece.eBlockState.IDLE) {
				GameObject 	go 		= Instantiate(m_pieces[m_index].gameObject, transform.position, transform.rotation) as GameObject;
				BlockPiece 	newPiece = go.GetComponent<BlockPiece>();
				
				//Has been delivered previously(swap blocks)
				if (isDelivered) {
					MonoSingleton<BlockManager>.Instance.SwapGrabbedPiece(m_deliveryPiece, newPiece);
					AttachToNewBlockPiece(newPiece);
				}
				//Is new, so force block into grab position
				else {
					if (m_switchFX != null) {
						GameObject fxgo = Instantiate(m_switchFX, transform.position, Quaternion.identity) as GameObject;
						fxgo.transform.parent = transform;
					}
					
					m_deliveryPiece 				= newPiece;
					m_deliveryPiece.transform.parent= transform.parent;
					
					MonoSingleton<BlockDeliveryBase>.Instance.ScaleRandomRoulettePiece(m_deliveryPiece);

					MonoSingleton<BlockManager>.Instance.m_playPanel.AddWidget(m_deliveryPiece.GetComponent<UIWidget>());
				}
				
				// Wraps the index, e.g. with 4 pieces and index 3 the next is 0.
				m_index 									= (m_index + 1) % m_pieces.Count;
			}
			
			//Wait for either the timer or a delivery
			float timeAccum									= 0;
			
			while(timeAccum < m_switchDelay) {
				yield return 1;
				
				if (m_deliveryPiece != null) {
					//Piece previously delivered (but unused), so delay
					if (m_deliveryPiece.State == BlockPiece.eBlockState.IDLE) {
						timeAccum						= 0f;
					}
				}
				else {
					// Ends the coroutine if the delivery piece has been destroyed elsewhere.
					yield break;
				}
				
				timeAccum							+= Time.deltaTime;
			}
		}
	}
	
	/// <summary>
	/// Returns null when nothing is in the slot yet; otherwise moves the piece onto the play panel
	/// before attaching.
	/// </summary>
	public BlockPiece GrabPieceFromDelivery() {
		if (m_deliveryPiece == null) {
			return null;
		}
		
		m_deliveryPiece.transform.parent = MonoSingleton<BlockManager>.Instance.m_playPanel.transform;
		AttachToNewBlockPiece(m_deliveryPiece);
		
		return m_deliveryPiece;
	}
	
	private void AttachToNewBlockPiece(BlockPiece p) {
		// Grid cells of the current piece are cleared first so the new piece can be tested against
		// a grid without it.
		m_deliveryPiece.ClearGridForAllBlocks();
		
		if (p.UpdateGridForAllBlocks() == false) {
			//Attempt to put the piece back to choose a different block
			if (MonoSingleton<BlockManager>.Instance.GrabbedPiece == p) {
				MonoSingleton<BlockManager>.Instance.GrabPiece(m_deliveryPiece, true);
			}
			
			//There must be awaiting blocks - reregister current delivery piece and clear the new piece
			m_deliveryPiece.UpdateGridForAllBlocks();
			Destroy(p.gameObject);
			
			// Steps the index back so the rejected piece is offered again next cycle.
			m_index--;
		}
		//Otherwise found a suitable replacement, so swap
		else {
			if (m_switchFX != null) {
				GameObject fxgo = Instantiate(m_switchFX, transform.position, Quaternion.identity) as GameObject;
				fxgo.transform.parent = transform;
			}
	
			// The roulette's current parent is the old placeholder; it is destroyed after the
			// roulette moves under the new piece.
			GameObject oldDelivery 		= transform.parent.gameObject;
			transform.parent			= p.transform;
		
			transform.localPosition		= Vector3.zero;
			transform.localRotation		= Quaternion.identity;
			
			Destroy(oldDelivery);		//Destroy old placeholder
			
			m_deliveryPiece				= p;
			
			p.CheckForUnsafePlacement();
		}
	}
}
