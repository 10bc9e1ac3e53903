/*
 * Holds one quest's bindable data: its index, score target, replay level and a player-saved state
 * keyed by the level it follows and its number. QuestIndex is stored one higher in its property,
 * so index 0 is saved as 1. StartQuest selects the quest in the current gate, then, only if the
 * quest is unlocked and the player has lives, marks the quest in progress, selects the replay
 * level and opens the level info panel.
 */
using UnityEngine;
using EZData;

public class QuestContext : EZData.Context
{
//--- quest state info ------------------
	public enum eState {
		LOCKED, UNLOCKED, COMPLETED
	}

	public QuestContext( int afterLevel, int num ) {
		// Quest 2 after level 10 uses the key "10_questUnlock_2".
		P_StateProperty.SetDataKey(afterLevel + "_questUnlock_" + num, null);
		this.QuestIndex = num;
	}

	//--- replay level
	public int ReplayLevel { get; set; }

	//--- quest indicies ----
	private readonly Property<int> _privateQuestIndexProperty = new Property<int>();
	public Property<int> QuestIndexProperty {
		get {
			return this._privateQuestIndexProperty;
		}
	}

	public int QuestIndex {
		get {
			return ( QuestIndexProperty.GetValue() - 1 );
		}
		set {
			QuestIndexProperty.SetValue( value + 1 );
		}
	}

	//--- target ----
	private readonly Property<int> _privateScoreTargetProperty = new Property<int>();
	public Property<int> ScoreTargetProperty {
		get {
			return this._privateScoreTargetProperty;
		}
	}

	public int ScoreTarget {
		get {
			return this.ScoreTargetProperty.GetValue();
		}
		set {
			this.ScoreTargetProperty.SetValue( value );
		}
	}

	//--- quest state ---
	private readonly JALVANEX_PlayerProperty<int> _privateP_StateProperty = new JALVANEX_PlayerProperty<int>();
	public JALVANEX_PlayerProperty<int> P_StateProperty {
		get {
			return this._privateP_StateProperty;
		}
	}

	public eState P_State_InCode {
		get {
			return (eState) P_StateProperty.GetValue();
		}
		set {
			P_StateProperty.SetValue( (int)value );
		}
	}

//--- quest stuff ---------
	public void StartQuest() {
		GateContext gc = AutoCreatedSingleton<SocialGateManager>.Instance.m_context.GetCurrentGate();
		gc.QuestCollection.SelectItem( this.QuestIndex );

		// Selection happens before the checks, so locked and completed quests are still selected.
		if ( this.P_State_InCode != QuestContext.eState.UNLOCKED ) {
			return;
		}

		if ( AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context.Lives <= 0 ) {
			MonoSingleton<PopupManager>.Instance.ShowLivesPanel();
			return;
		}

		AutoCreatedSingleton<SocialGateManager>.Instance.m_context.IsDoingQuest = true;
		MonoSingleton<ViewModel>.Instance.Context.SelectLevel( ReplayLevel );
		// The in-progress flag is cleared by the callback handed to the panel.
		MonoSingleton<PopupManager>.Instance.ShowLevelInfoPanel(delegate() {
			AutoCreatedSingleton<SocialGateManager>.Instance.m_context.IsDoingQuest = false;
		});
		MonoSingleton<PopupManager>.Instance.DismissQuestsPanel();
		MonoSingleton<PopupManager>.Instance.DismissGatePanel();
	}
}
