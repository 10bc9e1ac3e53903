/*
 * Spawns copies of a prefab at this object's position and rotation on a fixed interval, optionally
 * parented here and capped at a count. A reset restores the timer and count and re-enables
 * spawning.
 */
using UnityEngine;

[RequireComponent(typeof(JALVANEXResetable))]
public class ObjectSpawner : MonoBehaviour, JALVANEXNotifyReset {
	public GameObject m_objToSpawn;
	public float m_spawnEvery = 1;
	public bool m_bAttachToThis = false;
	/// <summary>
	/// Zero or a negative value means no limit.
	/// </summary>
	public int m_numToSpawn = -1;
	
	
	private float m_timer = 0;
	private int m_numSpawned = 0;
	
	
	void Start() {
		OnReset();
	}
	public void OnReset() {
		m_timer = 0;
		m_numSpawned = 0;
		enabled = true;
	}
	
	public void  Update (){
		// Spawning starts only once the timer strictly exceeds the interval; a backlog then spawns
		// several objects (timer 2.5 at interval 1 gives two), and the leftover time is dropped.
		if (m_timer > m_spawnEvery)
		{
			while (m_timer >= m_spawnEvery && enabled)
			{
				m_timer -= m_spawnEvery;
				GameObject go = Object.Instantiate(m_objToSpawn, transform.position, transform.rotation) as GameObject;
				if (m_bAttachToThis) {
					go.transform.parent = transform;
				}
				go.SetActive(true);
				
				JALVANEXResetable resetable = go.GetComponent<JALVANEXResetable>();
				if ( resetable != null) {
					// Marks spawned objects as not always existing.
					resetable.m_bAlwaysExists = false;
				}
				if ( m_numToSpawn > 0) {
					m_numSpawned++;
					if (m_numToSpawn == m_numSpawned) {
						enabled = false;
					}
				}
			}
			m_timer = 0;
		}
		m_timer += Time.deltaTime;
	}
	

}
