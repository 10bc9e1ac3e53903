/*
 * Keeps a gate's quest countdown text up to date. ResetQuestTicker stops any running ticker and
 * either clears the text or starts a coroutine that waits for a current gate, then writes the time
 * left until its unlock time each frame and, once that time is reached, clears the text and syncs
 * the gate's lock state.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using EZData;
using JALVANEX_Store;

public class SocialGateManager : AutoCreatedSingleton<SocialGateManager>
{
	public SocialGateManagerContext m_context;

	protected override void Awake()
	{
		base.Awake();
		this.m_context = new SocialGateManagerContext();
	}

	public void ResetQuestTicker( float secondsTilUnlock, GateContext gc ) {
		StopCoroutine("NextLifeTicker");

		if ( secondsTilUnlock <= 0 ) {
			gc.NextQuestTimeProperty.SetValue( string.Empty );
		} else {
			StartCoroutine("NextLifeTicker");
		}
	}

	private IEnumerator NextLifeTicker()
	{
		GateContext gc;

		while ( ( gc = m_context.GetCurrentGate() ) == null ) {
			yield return null;
		}

		DateTime questUnlockTime = gc.P_TimeTilQuest;
		DateTime currentTime = DateTime.UtcNow;

		while ( questUnlockTime > currentTime ) {
			TimeSpan timeSpan = questUnlockTime - currentTime;
			// For example, 1 h 5 m 3 s shows as 1:05:03; under an hour, 4 m 7 s shows as 4:07.
			if( (int)timeSpan.TotalHours > 0 ) {
				gc.NextQuestTimeProperty.SetValue( JALVANEXMiscTools.StringFormat( "{0}:{1:00}:{2:00}", Mathf.FloorToInt( (float)timeSpan.TotalHours ), timeSpan.Minutes, timeSpan.Seconds ) );
			} else {
				gc.NextQuestTimeProperty.SetValue( JALVANEXMiscTools.StringFormat( "{0}:{1:00}", timeSpan.Minutes, timeSpan.Seconds ) );
			}
			yield return null;

			currentTime = DateTime.UtcNow;
		}

		gc.NextQuestTimeProperty.SetValue( string.Empty );
		gc.SyncNextQuestLockState();

		yield break;
	}
}
