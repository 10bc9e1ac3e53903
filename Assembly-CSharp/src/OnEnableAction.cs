/*
 * When enabled, sets the active state of every listed GameObject and the enabled flag of every
 * listed script to m_bActivate, skipping null entries.
 */
using UnityEngine;

public class OnEnableAction : MonoBehaviour
{
	public GameObject[] m_gameObjects;
	public MonoBehaviour[] m_scripts;
	public string m_invokeMethod;
	public bool m_bActivate = true;

	private void OnEnable()
	{
		if(m_gameObjects != null)
		{
			foreach(GameObject go in m_gameObjects)
			{
				if(go != null)
				{
					go.SetActive(m_bActivate);
				}
			}
		}

		if(m_scripts != null)
		{
			foreach(MonoBehaviour mb in m_scripts)
			{
				if(mb != null)
				{
					mb.enabled = m_bActivate;

                    // The message goes out after the flag is set, whether the script is being
                    // enabled or disabled.
                    if (!string.IsNullOrEmpty(m_invokeMethod))
                    {
                        mb.SendMessage(m_invokeMethod);
                    }
				}
			}
		}
	}
}
