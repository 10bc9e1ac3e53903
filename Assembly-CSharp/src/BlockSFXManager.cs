/*
 * Plays one shared sound per clip for every piece whose sprite name maps to it. Awake pairs sprite
 * names with clips by list index. PlaySFX creates one sound object per clip the first time it is
 * needed and tracks which pieces use it. The sound starts when the first piece joins and stops
 * when RemoveSFX takes out the last one.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Manages SFX of various pieces.
/// </summary>
public class BlockSFXManager : SingletonResource<BlockSFXManager>
{
	public GameObject m_baseSFXObj;
	public List<AudioClip> m_sfx;
	public List<BlockPiece> m_pieces;

	Dictionary<string, AudioClip> m_blockToSound;
	Dictionary<AudioClip, SFXObj> m_sfxObjs;
	
	#region Unity Functions.

	void Awake()
	{
		m_blockToSound = new Dictionary<string, AudioClip>();
		m_sfxObjs = new Dictionary<AudioClip, SFXObj>();
		
		// Pairs by index and ignores the extra entries of the longer list; a repeated sprite name
		// makes Add throw.
		int l_len = Mathf.Min(m_pieces.Count, m_sfx.Count);
		for (int i = 0; i < l_len; ++i)
		{
			m_blockToSound.Add(m_pieces[i].GetSpriteName(), m_sfx[i]);
		}
	}
	
	#endregion
	
	public void PlaySFX(BlockPiece p)
	{
		AudioClip l_clip;
		if (m_blockToSound.TryGetValue(p.GetSpriteName(), out l_clip))
		{
			SFXObj l_sfxObj;
			if (!m_sfxObjs.TryGetValue(l_clip, out l_sfxObj))
			{
				l_sfxObj = new SFXObj();
				l_sfxObj.m_blocks = new HashSet<BlockPiece>();
				l_sfxObj.m_spawnedSFX = GameObject.Instantiate(m_baseSFXObj) as GameObject;
				l_sfxObj.m_blocks = new HashSet<BlockPiece>();
				l_sfxObj.m_spawnedSFX.transform.parent = transform;
				
				m_sfxObjs.Add(l_clip, l_sfxObj);
			}
			
			// Add returns false for a piece already in the set, so repeated calls do not restart
			// the sound.
			if (l_sfxObj.m_blocks.Add(p) && (l_sfxObj.m_blocks.Count == 1))
			{
				l_sfxObj.m_spawnedSFX.GetComponent<BasicSound>().Play(l_clip);
			}
		}
	}
	
	public void RemoveSFX(BlockPiece p)
	{
		AudioClip l_clip;
		SFXObj l_sfxObj;
		if (m_blockToSound.TryGetValue(p.GetSpriteName(), out l_clip))
		{
			if (m_sfxObjs.TryGetValue(l_clip, out l_sfxObj))
			{
				if (l_sfxObj.m_blocks.Remove(p))
				{
					// The spawned object is kept after stopping, so a later PlaySFX reuses it.
					if (l_sfxObj.m_blocks.Count == 0)
					{
						l_sfxObj.m_spawnedSFX.GetComponent<BasicSound>().Stop();	
					}
				}
			}
		}
	}
	
	public class SFXObj
	{
		public HashSet<BlockPiece> m_blocks;
		public GameObject m_spawnedSFX;	
	}
}
