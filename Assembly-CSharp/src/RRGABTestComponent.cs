/*
 * Shows or hides its GameObject by an A/B test value: the object stays only while the value for
 * m_ABValueID equals m_onValue. The value is taken from the test manager when ready, else from the
 * copy last saved in PlayerPrefs, and is checked again whenever the manager reports new data.
 */
using UnityEngine;

public class RRGABTestComponent : MonoBehaviour 
{
	public enum HideAction
	{
		Destroy = 0,
		Scale0 = 1,
	}

	public string m_ABValueID;
	public string m_onValue;

	private bool m_bForcedHidden;

	public HideAction m_hideAction;
		
	// Use this for initialization
	void Start () 
	{
		string value;

		if (RRGABTestManager.Instance.IsTestDataReady)
		{
			value = RRGABTestManager.Instance.GetTestValue(m_ABValueID);
			
			PlayerPrefs.SetString("ab_" + m_ABValueID, value);
			
		}
		else
		{
			value = PlayerPrefs.GetString("ab_" + m_ABValueID, string.Empty);
		}

		UpdateHidden( value != m_onValue);
		RRGABTestManager.Instance.RegisterForABData(ApplyABTestData);

	}


	void OnDestroy()
	{
		RRGABTestManager.Instance.UnregisterForABData(ApplyABTestData);
	}

	/// <summary>
	/// Hiding can only be forced on; passing false clears the flag but shows nothing until the next
	/// update.
	/// </summary>
	public void ForceHidden(bool bForced)
	{
		m_bForcedHidden = bForced;
		if (bForced)
		{
			UpdateHidden (true);
		}
	}

	private void UpdateHidden (bool bHide)
	{
		if (m_bForcedHidden)
		{
			bHide = true;
		}

		switch(m_hideAction)
		{
		case HideAction.Scale0:
			if(bHide)
			{
				transform.localScale = Vector3.zero;
			}
			else
			{
				transform.localScale = Vector3.one;
			}
			break;
		case HideAction.Destroy:
		default:
			if(bHide)
			{
				Destroy( gameObject );
			}
			break;
		}
	}
	
	private void ApplyABTestData()
	{
		var value = RRGABTestManager.Instance.GetTestValue(m_ABValueID);
		PlayerPrefs.SetString("ab_" + m_ABValueID, value);

		UpdateHidden( value != m_onValue);
	}
}
