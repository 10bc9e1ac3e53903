/*
 * Sprite widget whose type always reports Filled, with hand-written hooks that save, load and
 * re-link its state. Unity_Serialize writes its fields in a fixed order with alignment points.
 * Unity_Deserialize reads them back in exactly that order, so any change to one method must be
 * mirrored in the other. Unity_RemapPPtrs replaces the material, texture and atlas references with
 * replacement instances.
 */
using UnityEngine;
using System;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class UIFilledSprite : UISprite,IUnitySerializable
{
	public UIFilledSprite()
	{
	}

	/// <summary>
	/// mType is still written and read during serialization, but this getter ignores it and always
	/// returns Filled.
	/// </summary>
	public override Type type { get { return Type.Filled; } }

	public UIFilledSprite(System.UIntPtr dummy) : base(dummy) {}
	public override void Unity_Serialize ()
	{
		SerializedStateWriter.Instance.WriteUnityEngineObject (mMat);
		SerializedStateWriter.Instance.WriteUnityEngineObject (mTex);
		mColor.Unity_Serialize ();
		// The reader aligns at the same point after the color, and dropping either side shifts
		// every later read.
		SerializedStateWriter.Instance.Align ();
		SerializedStateWriter.Instance.WriteInt32 ((int)mPivot);
		SerializedStateWriter.Instance.WriteInt32 (mDepth);
		SerializedStateWriter.Instance.WriteUnityEngineObject (mAtlas);
		SerializedStateWriter.Instance.WriteString ((string)mSpriteName);
		SerializedStateWriter.Instance.WriteBoolean (mFillCenter);
		SerializedStateWriter.Instance.Align ();
		// Enums are stored as raw int32 and read back with a plain cast, so an unknown number
		// becomes an undefined enum value rather than an error.
		SerializedStateWriter.Instance.WriteInt32 ((int)mType);
		SerializedStateWriter.Instance.WriteInt32 ((int)mFillDirection);
		SerializedStateWriter.Instance.WriteSingle (mFillAmount);
		SerializedStateWriter.Instance.WriteBoolean (mInvert);
		SerializedStateWriter.Instance.Align ();
	}

	public override void Unity_Deserialize ()
	{
		mMat = SerializedStateReader.Instance.ReadUnityEngineObject () as UnityEngine.Material;
		mTex = SerializedStateReader.Instance.ReadUnityEngineObject () as UnityEngine.Texture;
		mColor.Unity_Deserialize ();
		SerializedStateReader.Instance.Align ();
		mPivot = (UIWidget.Pivot)SerializedStateReader.Instance.ReadInt32 ();
		mDepth = SerializedStateReader.Instance.ReadInt32 ();
		mAtlas = SerializedStateReader.Instance.ReadUnityEngineObject () as UIAtlas;
		mSpriteName = SerializedStateReader.Instance.ReadString () as string;
		mFillCenter = SerializedStateReader.Instance.ReadBoolean ();
		SerializedStateReader.Instance.Align ();
		mType = (Type)SerializedStateReader.Instance.ReadInt32 ();
		mFillDirection = (FillDirection)SerializedStateReader.Instance.ReadInt32 ();
		mFillAmount = SerializedStateReader.Instance.ReadSingle ();
		mInvert = SerializedStateReader.Instance.ReadBoolean ();
		SerializedStateReader.Instance.Align ();
	}

	public override void Unity_RemapPPtrs ()
	{
		// Casting to object makes this a plain reference test instead of UnityEngine.Object's
		// overloaded equality, so a destroyed but still-referenced object is also remapped.
		if ((object)mMat != null) {
			mMat = PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance (mMat) as UnityEngine.Material;
		}
		if ((object)mTex != null) {
			mTex = PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance (mTex) as UnityEngine.Texture;
		}
		if ((object)mAtlas != null) {
			mAtlas = PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance (mAtlas) as UIAtlas;
		}
	}
}
