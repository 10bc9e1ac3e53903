using UnityEngine;

public class FXKeepAliveWithSound : MonoBehaviour
{
	public bool m_bOnlyDisable;		//If true it the game object will simply be disabled when outliving its usefuleness
	public bool m_dontDestroyOnLoad;

	private ParticleSystem[] m_systems;
	private SFXCountCap m_sfxCap;



	/// <summary>
	/// Particle systems are gathered once, so children added later are not checked.
	/// </summary>
	void Awake()
	{
		m_systems = GetComponentsInChildren<ParticleSystem>();
		m_sfxCap = GetComponent<SFXCountCap>();

		if(m_dontDestroyOnLoad)
			DontDestroyOnLoad(gameObject);
	}

	// Update is called once per frame
	void Update ()
	{
		// With SFX turned off, playing audio no longer keeps the effect alive.
		if (audio != null && audio.isPlaying && JALVANEXOptionsHandler.IsSFXOn)
			return;
		
		//Nuke sfx cap automatically so it is not executed again in the chance that the fx is cached
		if(m_sfxCap != null)
		{
			m_sfxCap.enabled = false;
		}

		// Any live, still emitting system keeps the object for another frame.
		if (m_systems != null) {
			foreach (ParticleSystem system in m_systems) {
				if (system.IsAlive () && system.enableEmission)
					return;
			}
		}

		// Disabling leaves the object for reuse; otherwise it is destroyed.
		if(m_bOnlyDisable)
			gameObject.SetActive(false);
		else
			Destroy (gameObject);
	}
}
