/*
 * Reveals this object's children once the last released block piece has stayed in a spot accepted
 * by an ICheckPiecePosition in the parents for longer than m_waitTime. OnReset hides the children
 * and restarts the count, Update tracks the piece and the time, and TimesUp shows the children.
 */
using UnityEngine;

[RequireComponent(typeof(JALVANEXResetable))]
public class ActivateChildrenTimer : MonoBehaviour, JALVANEXNotifyReset
{
	public float m_waitTime;

	private float timer;
	private BlockPiece m_current;

	void Start()
	{
		float waittime;

		// The A/B test value is parsed with the invariant culture and replaces the inspector wait
		// time; an unparsable value keeps the inspector value.
		if (float.TryParse(AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestValue("StickyTutorialTime"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out waittime))
		{
			m_waitTime = waittime;
		}

		OnReset();
	}

	#region JALVANEXNotifyReset implementation
	public void OnReset ()
	{
		enabled = true;
		timer = 0;

		for (int i = 0; i < transform.childCount; ++i)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}
	}
	#endregion

	void Update()
	{
		BlockPiece grabbed = MonoSingleton<BlockManager>.Instance.GrabbedPiece;

		if (grabbed != null)
		{
			m_current = grabbed;
		}

		if (m_current != null && grabbed == null)
		{
			ICheckPiecePosition interfaceComponent = NguiUtils.GetComponentInParentsAs<ICheckPiecePosition>(gameObject);

			if (interfaceComponent.CheckPiecePosition(m_current))
			{
				// Time builds only while no piece is held. A held piece leaves timer unchanged,
				// and a failed check zeroes it.
				timer += JALVANEXTime.RealDeltaTimeCapped(30f);
			} 
			else
			{
				timer = 0;
			}
		}

		if (timer > m_waitTime)
		{
			// Disabling first stops Update, so TimesUp fires once until OnReset re-enables it.
			enabled = false;
            TimesUp();
		}
	}

	void TimesUp()
	{
		if(!gameObject.activeInHierarchy)
		{
			return;
		}

		for (int i = 0; i < transform.childCount; ++i)
		{
			transform.GetChild(i).gameObject.SetActive(true);
		}
	}
}
