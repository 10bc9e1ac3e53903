/*
 * Drives the scrolling level map. It places a player marker on the highest unlocked level, or on
 * the reached gate after it, and scrolls the map panel so the marker sits at the vertical centre.
 * When sMoveToNextLevel is set before the map is enabled, it walks the marker along a path to the
 * newly unlocked level. During that walk the coroutine blocks input and Back, and
 * DoneMovingToNewLevel and OnMoveToLevelFinished lift the block, re-centre the panel and may open
 * a popup. The panel offset, m_cachedLevelPos and the clip range all derive from the negated local
 * y of the marker, so they change together.
 */
using UnityEngine;
using System.Collections;
 using System.Collections.Generic;

[System.Serializable]
public class MapControlUI : MonoSingleton<MapControlUI>
{
	public GameObject m_mapPanel;

	private MapLevel m_currentLevel = null;
	/// <summary>
	/// Level the marker stands at, or the gate after it. It is matched against gates'
	/// m_afterLevelNum and levels' m_levelNum, and advanced only when a walk finds its destination
	/// level.
	/// </summary>
	private int m_currentLevelPlayerMarker;

	/// <summary>
	/// Panel position that centres the marker's target, as (0, -markerY, 0). DoneMovingToNewLevel
	/// tweens the panel here and UpdatePanelClipping takes the clip centre from it.
	/// </summary>
	private Vector3 m_cachedLevelPos = Vector3.zero;

	/// <summary>
	/// Added in local space so the marker sits beside a level icon rather than on it. It is applied
	/// to the start and end of a walk but not to the in-between nodes.
	/// </summary>
	private Vector3 m_playerMarkerOffset = new Vector3(35f, -35f, -35f);
	public GameObject m_playerMarker;
	public float m_playerMarkerMoveTime;

	public float m_zoomAmount;

	/// <summary>
	/// While true, Update makes the panel chase the marker's y every frame; it is set only for the
	/// walk.
	/// </summary>
	private bool m_lockCameraToPlayer = false;

	public static bool sOpenLevelPopupAfterMove = false;
	/// <summary>
	/// Static, so the under-construction popup shows once per run of the app even though the map is
	/// disabled and enabled again.
	/// </summary>
	public static bool sAlreadyViewedUnderConstruction = false;

	/// <summary>
	/// Set before the map is shown to request the walk in OnEnable. It is cleared by
	/// SetPlayerMarkerInitialPos and when the walk ends.
	/// </summary>
	public static bool sMoveToNextLevel = false;

	private bool m_playerHasChanged = false;

	public UIButtonTween m_gearButton;

	// Use this for initialization
	void Start()
	{

		SetPlayerMarkerInitialPos();
		TweenScale.Begin(gameObject,.1f, new Vector3(m_zoomAmount, m_zoomAmount, m_zoomAmount)); 
		JALVANEXPlayer.OnPlayerChanged += MarkPlayerHasChanged;
	}

	public void MarkPlayerHasChanged()
	{
		// While the map is hidden, the flag waits for OnEnable, which then repositions the marker
		// for the new player.
		m_playerHasChanged = true;
		if(gameObject.activeInHierarchy)
		{
			SetPlayerMarkerInitialPos();
			m_playerHasChanged = false;
		}
	}

	public void SetPlayerMarkerInitialPos()
	{
		// Placing the marker outright cancels any pending walk.
		if(sMoveToNextLevel)
			sMoveToNextLevel = false;

		m_currentLevelPlayerMarker = ViewModel.Instance.Context.LevelsInfo.P_MaxUnlockedLevel;
		// Past the last level there is no icon to stand on: with NumLevels 100 and
		// P_MaxUnlockedLevel 100, the marker goes to level 99.
		if(m_currentLevelPlayerMarker >= ViewModel.Instance.Context.LevelsInfo.NumLevels)
			m_currentLevelPlayerMarker--;

		Transform initMarkerTransform = null;

		GateContext gate = AutoCreatedSingleton<SocialGateManager>.Instance.m_context.GetGate(m_currentLevelPlayerMarker);
		// A reached gate after the marker's level means the player is held at that gate, so the
		// marker stands on the gate.
		if(gate != null && gate.P_ActiveState_InCode == GateContext.eActiveState.REACHED)
		{
			MapGate[] gates = transform.GetComponentsInChildren<MapGate>();
			
			foreach(MapGate g in gates)
			{
				if(g.m_afterLevelNum == m_currentLevelPlayerMarker)
				{

					initMarkerTransform = g.transform;
					break;
				}
			}
		}
		else
		{
			MapLevel[] levels = gameObject.GetComponentsInChildren<MapLevel>();
			foreach(MapLevel l in levels)
			{
				if(l.m_levelNum == m_currentLevelPlayerMarker)
				{
					 
					initMarkerTransform = l.transform;
					break;
				}
			}
		}

		// If nothing matches, the marker keeps its old position and the panel still centres on it.
		if(initMarkerTransform != null)
		{
			m_playerMarker.transform.position = initMarkerTransform.position;
			m_playerMarker.transform.localPosition = m_playerMarker.transform.localPosition + m_playerMarkerOffset;
		}

		// Negating the marker's local y scrolls that point to the centre: a marker at y 800 moves
		// the panel to y -800.
		m_mapPanel.transform.localPosition = new Vector3(0f, -m_playerMarker.transform.localPosition.y, 0f);
		m_cachedLevelPos = new Vector3(0f, -m_playerMarker.transform.localPosition.y, 0f);

		UpdatePanelClipping();

	}

	void Update()
	{
		if(m_lockCameraToPlayer)
		{
			//Basically follows the playerMarker;
			iTween.MoveUpdate(m_mapPanel, iTween.Hash("position", new Vector3(0f, -m_playerMarker.transform.localPosition.y, 0f), "time", 0.05f, "islocal", true));
		}

		if (Input.GetKeyDown(KeyCode.Mouse1))
		{
			m_gearButton.SendMessage("OnClick");
		}
	}

	public void OnEnable()
	{
		if (MonoSingleton<PopupManager>.Exists())
			MonoSingleton<PopupManager>.Instance.DismissAllPopups();
		// A quest ends with its level: back on the map the levels play as themselves.
		AutoCreatedSingleton<SocialGateManager>.Instance.m_context.IsDoingQuest = false;

		// Progress made while the map was away (a level won) unlocks the areas it reached.
		if (ViewModel.Instance.Context.m_onResetInfo != null)
			ViewModel.Instance.Context.m_onResetInfo();
		
		// A requested walk keeps the marker where it was so the walk starts from there. If the
		// player changed, the marker is reset instead, and since that clears sMoveToNextLevel, no
		// walk runs.
		if(!sMoveToNextLevel || m_playerHasChanged)
		{
			SetPlayerMarkerInitialPos();
			m_playerHasChanged = false;
		}

		//Show Under Construction Panel
		if(sMoveToNextLevel)
		{
			// With every level unlocked there is no next icon to walk to, so the walk is dropped
			// and the under-construction popup shows instead.
			if (ViewModel.Instance.Context.LevelsInfo.P_MaxUnlockedLevel >= ViewModel.Instance.Context.LevelsInfo.NumLevels)
			{
				if(!sAlreadyViewedUnderConstruction)
				{
					MonoSingleton<PopupManager>.Instance.ShowUnderConstructionPanel();
					sAlreadyViewedUnderConstruction = true;
				}
				sMoveToNextLevel = false;
			}
			else
			{
				MoveMarker();
			}
		}
	}

	public void MoveMarker()
	{
		StartCoroutine(MovePlayerMarkerToNextLevel());
	}

	private void OnDestroy()
	{
		JALVANEXPlayer.OnPlayerChanged -= MarkPlayerHasChanged;
	}

	private IEnumerator MovePlayerMarkerToNextLevel() 
	{
		// Input and Back stay blocked until OnMoveToLevelFinished. It is reached through
		// DoneMovingToNewLevel, either directly or when the marker's path tween completes.
		MonoSingleton<PopupManager>.Instance.EnableInputBlocker();
		MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(false, "MapControlUI");
		Vector3 playerPos = new Vector3(0f, -m_playerMarker.transform.localPosition.y, 0f);

		iTween.MoveTo(m_mapPanel, iTween.Hash("position", playerPos, 
		                                      "time", 0.5f, 
		                                      "easetype", iTween.EaseType.easeInOutSine, 
		                                      "islocal", true));

		// The wait outlasts the 0.5 s scroll before the panel starts following the marker.
		yield return new WaitForSeconds(.6f);

		LockCameraToPlayer();

		List<Vector3> nodes = new List<Vector3>();
		
		Transform currentLevelTransform = null;
		Transform newLevelTransform = null;

		MapLevel[] levels = transform.GetComponentsInChildren<MapLevel>();
		
		// If the gate after the marker's level is REACHED, the gate is the destination. Otherwise
		// the marker is leaving that gate, so the gate is the start.
		GateContext gate = AutoCreatedSingleton<SocialGateManager>.Instance.m_context.GetGate(m_currentLevelPlayerMarker);
		if(gate != null)
		{
			MapGate[] gates = transform.GetComponentsInChildren<MapGate>();
			foreach(MapGate g in gates)
			{
				if(g.m_afterLevelNum == m_currentLevelPlayerMarker)
				{
					if(gate.P_ActiveState_InCode == GateContext.eActiveState.REACHED)
						newLevelTransform = g.transform;
					else
						currentLevelTransform = g.transform;
				}
			}
		}

		int findMarkerIndex = m_currentLevelPlayerMarker;
		int maxlevel = Mathf.Max(1, ViewModel.Instance.Context.LevelsInfo.P_MaxUnlockedLevel);
	
		foreach(MapLevel l in levels)
		{
			// Because of the else-if, one level fills only one end: if the marker's level is also
			// the highest unlocked one, no destination is found and the walk ends below.
			if(currentLevelTransform == null && l.m_levelNum == findMarkerIndex)
			{
				currentLevelTransform = l.transform;
			}
			else if(newLevelTransform == null && l.m_levelNum == maxlevel)
			{
				m_currentLevelPlayerMarker = maxlevel;
				newLevelTransform = l.transform;
			}
		}

		if(currentLevelTransform == null || newLevelTransform == null)
		{
			Debug.LogError ("something has gone wrong, no current and/or new level found on map");
		}

		// With nowhere to walk to, the move ends here, which lifts the input blocker and Back's lock.
		if(currentLevelTransform == newLevelTransform || newLevelTransform == null)
		{
			DoneMovingToNewLevel();
			yield break;
		}
		
		// The destination is briefly moved under the area's parent so its localPosition is read
		// relative to that parent, not to the area, then it is put back.
		GameObject cachedArea = newLevelTransform.parent.gameObject;
		//temporarily unparent so we can get the local levelMarker Position
		newLevelTransform.transform.parent = cachedArea.transform.parent;
		Vector3 newLevelMarkerPos = newLevelTransform.localPosition;
		// Remembers the panel position that will centre the destination once the walk is done.
		m_cachedLevelPos = new Vector3(0f, -newLevelTransform.localPosition.y, 0f);
		
		//Reparent back
		newLevelTransform.transform.parent = cachedArea.transform;
		
		//Construct the circular paths
		List<Vector3> inBetweenNodes = new List<Vector3>();
		
		MapLevel nextLevel = newLevelTransform.GetComponent<MapLevel>();
		MapGate nextGate = newLevelTransform.GetComponent<MapGate>();

		// Level nodes take precedence over gate nodes; with none, the path runs straight to the
		// destination.
		if(nextLevel != null && nextLevel.m_moveNodes.Length > 0)
		{
			for(int i = 0; i < nextLevel.m_moveNodes.Length; i++)
			{
				//get the xy
				nextLevel.m_moveNodes[i].transform.parent = cachedArea.transform.parent;
				inBetweenNodes.Add(nextLevel.m_moveNodes[i].transform.localPosition);
				nextLevel.m_moveNodes[i].transform.parent = newLevelTransform;
				
			}
		}
		else if(nextGate != null && nextGate.m_moveNodes.Length > 0)
		{
			for(int i = 0; i < nextGate.m_moveNodes.Length; i++)
			{
				//get the xy
				nextGate.m_moveNodes[i].transform.parent = cachedArea.transform.parent;
				inBetweenNodes.Add(nextGate.m_moveNodes[i].transform.localPosition);
				nextGate.m_moveNodes[i].transform.parent = newLevelTransform;
				
			}
		}
		
		Vector3 currentLevelMarkerPos = m_playerMarker.transform.localPosition;
		newLevelMarkerPos += m_playerMarkerOffset;
	
		nodes.Add(currentLevelMarkerPos);

		if(inBetweenNodes.Count > 0)
		{
			foreach(Vector3 pos in inBetweenNodes)
			{
				// In-between nodes keep their x and y but take the marker's z.
				nodes.Add(new Vector3(pos.x, pos.y, m_playerMarker.transform.localPosition.z));
			}
		}

		nodes.Add(newLevelMarkerPos);
		
		// The path is start, nodes, destination: two move nodes give four points, walked linearly
		// over m_playerMarkerMoveTime.
		iTween.MoveTo(m_playerMarker, iTween.Hash(
			"path", nodes.ToArray(), 
			"time", m_playerMarkerMoveTime, 
			"easetype", iTween.EaseType.linear,
			"islocal", true,
			"oncompletetarget", gameObject,
			"oncomplete", "DoneMovingToNewLevel" 
			));
	}

	private void DoneMovingToNewLevel()
	{
		sMoveToNextLevel = false;
		ReleaseCameraLock();

		// The panel moves at a fixed speed, so a longer distance takes longer, while the 0.5 s
		// Invoke below does not wait for it.
		iTween.MoveTo(m_mapPanel, iTween.Hash( "position", m_cachedLevelPos, 
		                                      "speed", 40f, 
		                                      "easetype", iTween.EaseType.easeInOutQuad, 
		                                      "islocal", true));

		        Invoke("OnMoveToLevelFinished", 0.5f);
	}

	private void OnMoveToLevelFinished()
	{
		UpdatePanelClipping();
		MonoSingleton<PopupManager>.Instance.DisableInputBlocker();

		ViewModel.Instance.Context.SelectLevel(ViewModel.Instance.Context.LevelsInfo.P_MaxUnlockedLevel);

		// Opens the new level's popup once, then clears the flag.
		if(sOpenLevelPopupAfterMove)
		{
			sOpenLevelPopupAfterMove = false;
			// m_currentLevelPlayerMarker now holds the destination, so a reached gate after it
			// gets the gate panel instead of the level info panel.
			GateContext gate = AutoCreatedSingleton<SocialGateManager>.Instance.m_context.GetGate(m_currentLevelPlayerMarker);
			if(gate != null && gate.P_ActiveState_InCode == GateContext.eActiveState.REACHED)
			{
				MapGate[] gates = transform.GetComponentsInChildren<MapGate>();
				
				foreach(MapGate g in gates)
				{
					if(g.m_afterLevelNum == m_currentLevelPlayerMarker)
					{
						g.OnGateSelect(gameObject);
						break;
					}
				}
			}
			else
			{
				MonoSingleton<MenuControlUI>.Instance.ShowLevelInfoPanel();
			}
		}
		// Pairs with the disable at the start of the walk.
		MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(true, "MapControlUI");
	}

	//  clipRange = (x, y, z, w);
	private void UpdatePanelClipping() 
	{
		UIPanel panelComponent = m_mapPanel.GetComponent<UIPanel>();
		// Keeps the clip size (z, w) and moves only the centre, to y = -m_cachedLevelPos.y, which
		// is the marker's local y.
		Vector2 clippingBound = new Vector2(panelComponent.clipRange.z, panelComponent.clipRange.w);
		panelComponent.clipRange = new Vector4(0, -m_cachedLevelPos.y, clippingBound.x, clippingBound.y);
	}
	
	private void LockCameraToPlayer()
	{
		m_lockCameraToPlayer = true;
	}

	private void ReleaseCameraLock()
	{
		m_lockCameraToPlayer = false;
	}

}
