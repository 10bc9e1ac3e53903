/*
 * Keeps a shrunken preview piece beside each offered piece; when that piece is taken, its preview
 * slides into the vacated spot at full size, becomes an offered piece and gets a preview of its
 * own. m_nextPieceMap links each offered piece to its waiting preview. OnResetAfterWait creates
 * the first previews, a grab or HandleRoulettePiece starts a drop, and the iTween completion
 * callback DropDone finishes it. StopSpawning sets m_stopped and destroys unlocked previews, so
 * drops that finish later are thrown away.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockXStack : BlockXChoice
{
   /// <summary>
   /// Set by HandleRoulettePiece so that the next successful grab skips ScaleNextPiece, because the
   /// roulette path has already dropped that piece's preview; cleared after that grab.
   /// </summary>
   private bool wasRoulette = false;
   private bool m_stopped = false;

   /// <summary>
   /// Offset in block coordinates from the offered piece's centre to its preview; ScaleNextPiece
   /// subtracts it again to find where the preview drops.
   /// </summary>
   public Vector3 m_nextPieceOffset = new Vector3(10, 10, 0);
   public Vector3 m_nextPieceScale = new Vector3(0.3f, 0.3f, 1.0f);
   public float m_dropTime = 0.5f;

   /// <summary>
   /// Key is an offered piece, value is its preview; an entry is removed as soon as its preview
   /// starts dropping.
   /// </summary>
   private Dictionary<BlockPiece, BlockPiece> m_nextPieceMap = new Dictionary<BlockPiece, BlockPiece>();

   private void MakeNextPiece(BlockPiece mainPiece)
   {
      GameObject newGameObject = BlockManager.Instance.SpawnPiece(null);
      BlockPiece bp = newGameObject.GetComponent<BlockPiece>();
      bp.transform.localPosition = GetNextPieceLocalPos(mainPiece);

      // Bounding box of the blocks' world x and y, seeded with extremes so the first block sets
      // both corners.
      Vector3 min = new Vector3(float.MaxValue, float.MaxValue, 0.0f);
      Vector3 max = new Vector3(float.MinValue, float.MinValue, 0.0f);

      for(int i = 0; i < bp.m_blocks.Length; ++i)
      {
         Block b = bp.GetBlockAt(i);
         if(b != null)
         {
            Vector3 worldPos = b.transform.position;

            if(worldPos.x < min.x) min.x = worldPos.x;
            if(worldPos.y < min.y) min.y = worldPos.y;

            if(worldPos.x > max.x) max.x = worldPos.x;
            if(worldPos.y > max.y) max.y = worldPos.y;
         } 
      }

      // Moves the piece so its block centre sits on its pivot: pivot (5,5) with blocks spanning x
      // 4..8 and y 5..7 gives centre (6,6) and offset (-1,-1). This is measured before the scale
      // shrinks the piece.
      Vector3 centerOffset = bp.transform.position - ((min + max) * 0.5f);
      centerOffset.z = 0;

      bp.transform.position += centerOffset;
      bp.transform.localScale = m_nextPieceScale;

      m_nextPieceMap[mainPiece] = bp;
   }

   private Vector3 GetNextPieceLocalPos(BlockPiece mainPiece)
   {
      Vector3 min = new Vector3(float.MaxValue, float.MaxValue, 0.0f);
      Vector3 max = new Vector3(float.MinValue, float.MinValue, 0.0f);

      for(int i = 0; i < mainPiece.m_blocks.Length; ++i)
      {
         Block b = mainPiece.GetBlockAt(i);
         if(b != null)
         {
            Vector3 worldPos = b.transform.position;

            if(worldPos.x < min.x) min.x = worldPos.x;
            if(worldPos.y < min.y) min.y = worldPos.y;

            if(worldPos.x > max.x) max.x = worldPos.x;
            if(worldPos.y > max.y) max.y = worldPos.y;
         } 
      }

      // The world centre of the offered piece's blocks, converted to block coordinates; z is taken
      // from m_topLeft.
      Vector3 centerOffset = BlockManager.Instance.World2BlockCoordinates((min + max) * 0.5f);
      centerOffset.z = BlockManager.Instance.m_topLeft.transform.localPosition.z;

      return centerOffset + m_nextPieceOffset;
   }

   public override void OnResetAfterWait()
   {
      base.OnResetAfterWait();
      m_stopped = false;
      for(int i = 0; i < m_blockPieces.Count; i++)
      {
         MakeNextPiece(m_blockPieces[i]);
      }
   }

	public override BlockPiece TryGrabPiece(Vector3 xformedClick, float sqrRad, bool ghostOnly)
	{
		BlockPiece grabbed = base.TryGrabPiece(xformedClick, sqrRad, ghostOnly);
		if(grabbed != null)
      {
         m_blockPieces.RemoveNulls(false);

         if(!wasRoulette)
         {
            ScaleNextPiece(grabbed);
         }
         wasRoulette = false;
      }
		return grabbed;
	}
   
   public override void ScaleRandomRoulettePiece(BlockPiece newP)
   {
      // A roulette replacement appears at full size, not at preview scale.
      newP.transform.localScale = Vector3.one;
   }

	public override void HandleRoulettePiece(BlockPiece p)
	{
      ScaleNextPiece(p);
      wasRoulette = true;
	}

   private void ScaleNextPiece(BlockPiece p)
	{
      BlockPiece nextPiece;
      // Without a recorded preview, one is spawned at the preview position, but it is not centred
      // or scaled first.
      if(!m_nextPieceMap.TryGetValue(p, out nextPiece))
      {
         Debug.LogError("WTF... no next piece?");
         
         GameObject newGameObject = BlockManager.Instance.SpawnPiece(null);
         nextPiece = newGameObject.GetComponent<BlockPiece>();
         nextPiece.transform.localPosition = GetNextPieceLocalPos(p);
      }
      else
      {
         m_nextPieceMap.Remove(p);
      }

      // Local position minus m_nextPieceOffset is the offered piece's centre in block coordinates.
      // Move and scale share the same time and easing, so the preview arrives at full size.
      // DropDone receives the preview.
      iTween.MoveTo(nextPiece.gameObject,
                    iTween.Hash("position",    
                                 BlockManager.Instance.Block2WorldCoordinates(nextPiece.transform.localPosition - m_nextPieceOffset), 
                                "time",        m_dropTime,
                                "easetype",    iTween.EaseType.easeInExpo,
                                "oncompletetarget",     gameObject,
                                "oncomplete",  "DropDone",
                                "oncompleteparams", nextPiece));

      iTween.ScaleTo(nextPiece.gameObject,
                     iTween.Hash("scale", Vector3.one,
                                 "time", m_dropTime,
                                 "easetype", iTween.EaseType.easeInExpo));
   }

   public void DropDone(object which)
   {
      BlockPiece p = (BlockPiece)which;
      // A preview still dropping when spawning stopped is not offered, and gets no preview.
      if(m_stopped)
      {
         p.DestroyMe(0f);
         return;
      }
      // The dropped preview becomes an offered piece and gets its own preview, which continues the
      // stack.
      m_blockPieces.Add(p);
      MakeNextPiece(p);
   }

	protected override void DelayedNewPieces()
	{
	}

   public override void StopSpawning()
   {
      base.StopSpawning();
      m_stopped = true;

      // Locked previews are not stopped or destroyed, but Clear still removes them from the map.
      foreach(var kvp in m_nextPieceMap)
      {
         if(kvp.Value != null)
         {
            if(!kvp.Value.IsLocked)
            {
               iTween.Stop(kvp.Value.gameObject);
               kvp.Value.DestroyMe(0f);
            }
         }
      }

      m_nextPieceMap.Clear();
   }
}
