/*
 * Base for the ways pieces are delivered to the board. Start keeps the component alive through
 * resets and triggers the first reset. Each reset waits one frame before calling OnResetAfterWait,
 * where subclasses set up their pieces or timers.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Serialization;

[RequireComponent(typeof(JALVANEXResetable))]
public abstract class BlockDeliveryBase : MonoSingleton<BlockDeliveryBase>, JALVANEXNotifyReset
{
	public abstract void StopSpawning();

	protected virtual void Start()
	{
		var resetable = GetComponent<JALVANEXResetable>();
		if( resetable == null )
		{
			resetable = gameObject.AddComponent<JALVANEXResetable>();
		}
		resetable.m_bAlwaysExists = true;
		OnReset();
	}

	public virtual BlockPiece TryGrabPiece(Vector3 xformedClick, float sqrRad, bool ghostOnly)
	{
		return( null );
	}

	public void OnReset()
	{
		StartCoroutine(WaitOneReset());
	}

	private IEnumerator WaitOneReset()
	{
		yield return 0;
		OnResetAfterWait();
	}

	virtual public void OnResetAfterWait()
	{
	}

	virtual public void ScaleRandomRoulettePiece( BlockPiece newP )
	{
		
	}

	public virtual string ToReportString()
	{
		return name+"("+GetType()+")";
	}
}
