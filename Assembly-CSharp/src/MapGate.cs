/*
 * Builds one social gate's context from inspector values, adds it to the shared gate collection
 * and binds it to this object. When a reached gate is selected, it opens the gate panel.
 */
using UnityEngine;

[System.Serializable]
public class MapGate : MonoBehaviour
{
	public int m_afterLevelNum;
	public int[] m_questLevels = new int[] {1, 2, 3};
	public int[] m_questScores = new int[] {15000, 20000, 25000};

	public GameObject[] m_moveNodes;

	public JALVANEXStoreItem m_item;

	private GateContext m_gateContext = null;

	private int m_collectionIndex;

	// Use this for initialization
	void Awake()
	{
		NguiRootContext root = this.gameObject.AddComponent<NguiRootContext>();
		m_gateContext = new GateContext(m_afterLevelNum, m_questLevels, m_questScores);
		m_gateContext.FriendsRequired = SocialGateManagerContext.FriendsRequired;
		m_gateContext.StoreItem = m_item;

		AutoCreatedSingleton<SocialGateManager>.Instance.m_context.GateCollection.Add(m_gateContext);
		// Index of the entry just added. OnGateSelect selects by it, so it stays valid only while
		// the collection keeps its order.
		m_collectionIndex = AutoCreatedSingleton<SocialGateManager>.Instance.m_context.GateCollection.Count - 1;
		root.SetContext(m_gateContext);

		UCOnlinePlayer.Player currentOnlinePlayer = AutoCreatedSingleton<UCOnlinePlayer>.Instance.CurrentPlayer;
		// When the player's next and last level both equal this gate's level, the player is
		// stopped here. A still collapsed gate is then marked reached and its next quest's lock
		// state synced.
		if(currentOnlinePlayer != null 
		   && currentOnlinePlayer.nextLevel == currentOnlinePlayer.lastLevel 
		   && currentOnlinePlayer.nextLevel == m_afterLevelNum
		   && m_gateContext.P_ActiveState_InCode == GateContext.eActiveState.COLLAPSED)
		{ 
			m_gateContext.P_ActiveState_InCode = GateContext.eActiveState.REACHED;
			m_gateContext.SyncNextQuestLockState();
		}
	}
	
	public void OnGateSelect(GameObject sender)
	{
		if(m_gateContext.P_ActiveState_InCode != GateContext.eActiveState.REACHED)
		{
			return;
		}

		// The gate is selected in the collection before the panel is shown.
		AutoCreatedSingleton<SocialGateManager>.Instance.m_context.GateCollection.SelectItem(m_collectionIndex);
		MonoSingleton<PopupManager>.Instance.ShowGatePanel();
	}
}
