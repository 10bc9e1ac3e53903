/*
 * Collects achievement definitions in the order they are reported as unlocked, until ClearRecent
 * empties the list; GetRecentlyAchieved returns a separate array, so later unlocks don't change
 * one already handed out.
 */
using UnityEngine;
using System.Collections.Generic;

public class JALVANEXAchievementTracker : Singleton<JALVANEXAchievementTracker> {
	
	List<JALVANEXAchievements.AchievementDef> m_recentlyAchieved = new List<JALVANEXAchievements.AchievementDef>();

	public void ClearRecent()
	{
		m_recentlyAchieved.Clear();
	}

	public void NotifyUnlocked(JALVANEXAchievements.AchievementDef achievement)
	{
		m_recentlyAchieved.Add(achievement);
	}

	public JALVANEXAchievements.AchievementDef[] GetRecentlyAchieved()
	{
		return m_recentlyAchieved.ToArray();
	}
}
