/*
 * A piece with an optional overlay sprite stretched over its block rectangle; the sprite's name,
 * when present, also serves as the piece's sprite name and string ID.
 */
using UnityEngine;

public class SpecialPiece : BlockPiece
{
	public UISprite m_specialSprite;

	public override void Start()
	{
		base.Start();
		SetSpriteTransform( BlockManager.Instance.m_blockSize );
	}

	public void SetSpriteTransform( float blockSize ) {
		Vector3 localPos;
		Vector3 localScale;

		GetSpriteTransform( blockSize, out localPos, out localScale );

		if ( m_specialSprite != null ) {
			m_specialSprite.transform.localPosition = localPos;
			m_specialSprite.transform.localScale = localScale;
		}
	}

	/// <summary>
	/// The overlay covers the piece's block rectangle; block cells are centred on whole multiples of
	/// the block size.
	/// </summary>
	private void GetSpriteTransform( float blockSize, out Vector3 localPos, out Vector3 localScale ) {
		ShrinkBounds();
		// Keeps the sprite's depth so only x, y and size change.
		float z = ( m_specialSprite != null ) ? m_specialSprite.transform.localPosition.z : 0f;
		// For example, a rectangle from 0 to 2 wide and 0 to 1 high with size 64 gives position
		// (32, 0) and width 128.
		localPos = new Vector3( ( m_pieceRect.center.x - 0.5f ) * blockSize, ( m_pieceRect.center.y - 0.5f ) * blockSize, z );
		localScale = new Vector3( m_pieceRect.width * blockSize, m_pieceRect.height * blockSize, 1f );
	}

	public override string GetSpriteName() {
		return ( m_specialSprite != null ) ? m_specialSprite.spriteName : base.GetSpriteName();
	}

	public override string BlockStringID {
		get {
			return ( m_specialSprite != null ) ? m_specialSprite.spriteName : base.BlockStringID;
		}
	}
}
