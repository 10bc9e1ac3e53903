/*
 * Fills in a missing reference on centring children whenever their table lays out again. Start
 * registers OnReposition as the UITable's reposition callback and runs it once at once, so
 * children present at start are covered too. Each pass sets only children whose objRef is null, so
 * references already set are kept. UnityFastInvoke_Start wraps Start and passes any exception to
 * HandleFastCallException. Serialization stores only m_objRef.
 */
using System;
using UnityEngine;

/// <summary>
/// Gives each JALVANEX_UICenterChildren under this table m_objRef as its reference when it has
/// none.
/// </summary>
public class SetGoalPostCenter : MonoBehaviour
{
	public Transform m_objRef;

	public SetGoalPostCenter()
	{
	}

	private void Start()
	{
		// Assigning rather than adding replaces any reposition callback the table already had.
		GetComponent<UITable>().onReposition = OnReposition;
		OnReposition();
	}

	private void OnReposition()
	{
		foreach (JALVANEX_UICenterChildren child in transform.GetComponentsInChildren<JALVANEX_UICenterChildren>())
		{
			if (child.objRef == null)
			{
				child.objRef = m_objRef;
			}
		}
	}

	public SetGoalPostCenter(UIntPtr dummy)
		: base(dummy)
	{
	}

	public override void UnityFastInvoke_Start()
	{
		try
		{
			Start();
		}
		catch (Exception ex)
		{
			MonoBehaviour.HandleFastCallException(ex);
		}
	}

	public override void Unity_Serialize()
	{
		UnityEngine.Serialization.SerializedStateWriter.Instance.WriteUnityEngineObject(m_objRef);
	}

	public override void Unity_Deserialize()
	{
		m_objRef = UnityEngine.Serialization.SerializedStateReader.Instance.ReadUnityEngineObject() as Transform;
	}

	public override void Unity_RemapPPtrs()
	{
		if (m_objRef != null)
		{
			m_objRef = UnityEngine.Serialization.PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(m_objRef) as Transform;
		}
	}
}
