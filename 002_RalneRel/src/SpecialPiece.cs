using UnityEngine;

public class SpecialPiece : BlockPiece
{
	public UISprite m_specialSprite;

	public override void Start()
	{
		base.Start();
		// Scales the special overlay to the board's block size once it is known at Start.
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

	public override string GetSpriteName() {
		// With an overlay sprite its name is the piece's sprite name and ID, so special pieces are
		// told apart by overlay.
		return ( m_specialSprite != null ) ? m_specialSprite.spriteName : base.GetSpriteName();
	}

	public override string BlockStringID {
		get {
			return ( m_specialSprite != null ) ? m_specialSprite.spriteName : base.BlockStringID;
		}
	}
}
