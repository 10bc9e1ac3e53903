using UnityEngine;

/// <summary>
/// Counts m_deathTime down each frame and at zero either hides the renderer, returns the object to
/// its pool, removes it as resetable, or destroys it.
/// </summary>
public class SelfDestruct : MonoBehaviour, JALVANEXNotifyReset
{
	public delegate void OnDestroyDelegate();

	public float m_deathTime;
	public bool m_useDeltaTime = true;
	private float m_initialDeathTime;
	public bool m_bHideOnly;
	private OnDestroyDelegate m_del;

	public void SetOnDestroyDelegate(OnDestroyDelegate del)
	{
		m_del = del;
	}

	private void Start()
	{
		// Captured once so OnReset can restart the countdown at the inspector value.
		m_initialDeathTime = m_deathTime;
	}

	public void OnReset()
	{
		m_deathTime = m_initialDeathTime;
		enabled = true;
	}

	private void Update()
	{
		if (m_useDeltaTime)
		{
			m_deathTime -= Time.deltaTime;
		}
		else
		{
			m_deathTime -= JALVANEXTime.RealDeltaTime;
		}

		if (m_deathTime <= 0f)
		{
			if (m_del != null)
			{
				// Runs before hiding or removal; a hidden object then stops counting until a reset.
				m_del();
			}

			if (m_bHideOnly && renderer != null)
			{
				renderer.enabled = false;
				enabled = false;
			}
			else
			{
				JALVANEXGameObjectPoolMember pooledMember = GetComponent<JALVANEXGameObjectPoolMember>();
				if (pooledMember != null)  // the object belongs to a pooled group, so return the object to the pool instead of destroying it
				{
					pooledMember.PoolReturn();
				}
				else
				{
					JALVANEXResetable resetable = GetComponent<JALVANEXResetable>();
					if (resetable != null)
					{
						JALVANEXResetable.Remove(gameObject);
					}
					else
					{
						Destroy(gameObject);
					}
				}
			}
		}
	}
}
