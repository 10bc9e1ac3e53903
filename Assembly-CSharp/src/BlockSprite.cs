using UnityEngine;

/// <summary>
/// Blockster UI Sprite.
/// Clones the NGUI Sprite, with modifications for sprite sheet handling.
/// </summary>
public class BlockSprite : UISprite
{
	/// <summary>
	/// Per instance UV.
	/// </summary>
	public Rect m_subUV = new Rect(0f ,0f ,1f,1f);
	
	/// <summary>
	/// Updates the UV points of the sprite based on per-instance values.
	/// </summary>
	/// <param name="force"></param>
	public override void UpdateUVs (bool force)
	{
		// Sliced and tiled sprites depend on scale, so a scale change marks the sprite as changed.
		if (type == Type.Sliced || type == Type.Tiled)
		{
			if (cachedTransform.localScale != mScale)
			{
				mScale = cachedTransform.localScale;
				mChanged = true;
			}
		}

		// UVs are rebuilt only when forced. The sub UV is then applied to both rects before they
		// are converted to texture coordinates.
		if (isValid && force)
		{
			Texture tex = mainTexture;

			if (tex != null)
			{
				mInner = mSprite.inner;
				mOuter = mSprite.outer;

				// [MAIN MODIFICATION] Changes the inner and outer UV based on the sub UV.
				mInner.x += mInner.width * m_subUV.x;
				// The sub UV is a fraction of the sprite rect. For example, a 64 wide rect at x
				// 128 with sub x 0.5 and width 0.5 becomes x 160, width 32.
				mInner.y += mInner.height * m_subUV.y;
				mInner.width *= m_subUV.width;
				mInner.height *= m_subUV.height;
				
				mOuter.x += mOuter.width * m_subUV.x;
				mOuter.y += mOuter.height * m_subUV.y;
				mOuter.width *= m_subUV.width;
				mOuter.height *= m_subUV.height;
				
				
				mInnerUV = mInner;
				mOuterUV = mOuter;

				// With pixel coordinates, the rects are converted to 0..1 UVs only after the sub
				// UV is applied, so the sub UV fractions stay in pixel space.
				if (atlas.coordinates == UIAtlas.Coordinates.Pixels)
				{
					mOuterUV = NGUIMath.ConvertToTexCoords(mOuterUV, tex.width, tex.height);
					mInnerUV = NGUIMath.ConvertToTexCoords(mInnerUV, tex.width, tex.height);
				}
			}
		}
	}
}
