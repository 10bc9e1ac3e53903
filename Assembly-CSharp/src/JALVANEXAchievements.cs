/*
 * Keeps a static registry of achievement definitions: each AchievementDef adds itself to the
 * shared list when constructed and tracks a current progress value against a trigger threshold.
 * That value is persisted in the player's extra data under the key built by DataString. SetValue
 * is the one place an unlock is detected; crossing the threshold notifies the tracker and, for
 * online definitions, submits to analytics and the Xbox Live bridge. The static methods run load,
 * reset, save, resubmit and legacy migration over the whole registry. Values copied by
 * CheckBackwardsCompat reach the definitions only through a later RefreshAchievements.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class JALVANEXAchievements {

    public static string ms_GCPostFix = string.Empty;
	public static bool m_bUseOF = true;
    public static bool m_bUseGameCircle = false;

	/// <summary>
	/// Every constructed AchievementDef appends itself here and nothing shown removes entries, so
	/// building the same achievement twice leaves two entries.
	/// </summary>
	static List<AchievementDef> ms_achievementData = new List<AchievementDef>();
	
	public class AchievementDef
	{
        int m_id;
        int m_triggeredVal;

        int m_currentVal;

		bool m_bNotOnline;

		LocalizedString m_name;
		LocalizedString m_desc;

		public int m_iconID;
		public int m_reward; //How much do we want to reward for this achievement

		bool m_bNotOnlineGCOF;

        public AchievementDef(string achName, string desc, int reward, int iconID, int triggeredAt)
        {
			m_bNotOnline = true;

			// The id is the name's hash, so two names with equal hashes would share a DataString
			// key and an Xbox id; OverrideID can replace it.
			m_id = achName.GetHashCode();

			m_triggeredVal = triggeredAt;

			ms_achievementData.Add(this);

			m_name = new LocalizedString(achName);
			m_desc = new LocalizedString(desc);

			m_iconID = iconID;

			m_reward = reward;

			m_bNotOnlineGCOF = true;
		}
		
		/// <summary>
		/// Leaves m_bNotOnline at false, so definitions built this way use the "achieve_" key and
		/// submit on unlock; m_name and m_desc stay null, so Name and Desc return null.
		/// </summary>
		public AchievementDef(int id, int triggeredAt)
        {
			m_id = id;

			m_triggeredVal = triggeredAt;

			ms_achievementData.Add(this);
		}

		public string Name
		{
			get { return m_name == null ? null : (string)m_name; }
		}

		public string Desc
		{
			get { return m_desc == null ? null : (string)m_desc; }
		}

		public string DataString
		{
			// Offline definitions give "ach_<id>", e.g. id 42 gives "ach_42"; the others give
			// "achieve___default_42", since gcBit is empty on every path and is then set to
			// "__default".
			get 
			{
				string gcBit = string.Empty;

				if (m_bNotOnline)
					return "ach_" + m_id;

				if (gcBit == string.Empty)
					gcBit = "__default";

				return "achieve_" + gcBit + "_" + m_id; 
			}
		}


		string StripPunctuation(string s)
		{
			var sb = new StringBuilder();
			foreach (char c in s)
			{
				// Hyphens are kept while other punctuation and whitespace are dropped, e.g. "Go,
				// go-go!" becomes "Gogo-go".
				if ( c=='-' || (!char.IsPunctuation(c) && !char.IsWhiteSpace(c)))
					sb.Append(c);
			}
			return sb.ToString();
		}

		public void ResetValue()
		{
			m_currentVal = 0;
		}

		public void RefreshValue()
		{
			// Assigns the stored value directly rather than through SetValue, so loading a value
			// past the threshold raises no unlock notice or submission.
			m_currentVal = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra[DataString].AsInt();
		}

		public void SaveValue()
		{
			AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra[DataString].SetValue(m_currentVal);
		}

        public void DebugUnlock()
        {
            OnscreenLog.m_bEnableLog = true;
            OnscreenLog.LogData("CHEATER", "Debug unlock achievement was called!");
            // Sets the value to exactly the threshold through SetValue, so it only unlocks if the
            // value was still below it.
            SetValue(m_triggeredVal);
        }

        /// <summary>
        /// Returns true only on the call that moves the value from below m_triggeredVal to at or
        /// above it; e.g. with trigger 10 and current 8, SetValue(12) unlocks and a later
        /// SetValue(15) does not. A lowered value that rises again unlocks again. An unchanged
        /// value returns false with no side effects.
        /// </summary>
        public bool SetValue( int newVal )
        {
            if (newVal == m_currentVal)
                return false;

			bool bUnlocked = false;

			if (m_currentVal < m_triggeredVal && newVal >= m_triggeredVal)
			{
				Debug.Log("Achievement unlocked: [" + m_id + "] = " + newVal, "ACH");
				bUnlocked = true;

				if (Singleton<JALVANEXAchievementTracker>.Exists())
					Singleton<JALVANEXAchievementTracker>.Instance.NotifyUnlocked(this);

				if (!m_bNotOnline)
					this.SubmitAchievement();
            }

			// The new value is stored only after notification, so IsUnlocked still reports false
			// while the tracker and submission run.
			m_currentVal = newVal;

            return bUnlocked;
        }

		public void SubmitAchievement()
		{
			Dictionary<string, string> achData = new Dictionary<string, string>();
			achData["which"] = m_id.ToString();
			achData["desc"] = this.Desc;
			JALVANEXAnalytics.LogEventWithParameters("Game.Achievement", achData, false, false);

			// The cast keeps the bits of a negative id, so a hash of -1 is sent as 4294967295.
			if(AutoCreatedSingleton<RRGXBoxLiveBridge>.Exists())	AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.UnlockAchievement((uint)m_id);
		}

        public bool Add(int amount)
        {
			// A negative amount lowers the value through the same unlock check.
			int newVal = m_currentVal + amount;

			return SetValue(newVal);
        }

		public void UpdatePercentages()
		{
			float threshold = Mathf.Min(100.0f, ( (float)m_currentVal/(float)m_triggeredVal)*100.0f );

			if (!m_bNotOnlineGCOF)
			{
			}
		}
		
		public override string ToString()
        {
            return m_id.ToString();
        }
		
		public int ToInt()
		{
			return m_id;
		}
		
		public int GetCurrentVal()
		{
			return m_currentVal;
		}


		public int GetReward()
		{
			return m_reward;
		}

        public int GetNeededVal()
        {
			return m_triggeredVal;
        }

		public float GetPercentComplete()
		{
			// Clamped to 0..1, e.g. 3 of 4 gives 0.75, 6 of 4 gives 1 and a negative value gives
			// 0.
			return Mathf.Clamp01( (float)m_currentVal / (float)m_triggeredVal );
		}

		public bool IsUnlocked()
		{
			return m_currentVal >= m_triggeredVal;
		}
		
		public void OverrideID(int id)
		{
			m_id = id;
		}
    }

	public static List<AchievementDef> GetAchievements()
	{
		return ms_achievementData;
	}

	public static void RefreshAchievements()
	{
		foreach (AchievementDef def in ms_achievementData)
		{
			def.RefreshValue();
		}
	}

	public static void ResetAchievements()
	{
		foreach (AchievementDef def in ms_achievementData)
		{
			def.ResetValue();
		}
	}

	public static void SaveOutAchievementData()
	{
		foreach (AchievementDef def in ms_achievementData)
		{
			def.UpdatePercentages();
			def.SaveValue();
		}
	}

	public static void ResubmitAchievements()
	{
		// Unsubscribes itself first, so as an OnReceiveAchievements handler it runs once per
		// subscription.
		RRGXBoxLiveBridge.OnReceiveAchievements -= ResubmitAchievements;

		foreach (AchievementDef def in ms_achievementData)
		{
			// Offline definitions are included too, since SubmitAchievement does not check
			// m_bNotOnline.
			if (def.IsUnlocked())
				def.SubmitAchievement();
		}
	}

	public static void CheckBackwardsCompat()
	{
		foreach (AchievementDef def in ms_achievementData)
		{
			// Copies only a positive legacy PlayerPrefs value stored under the same key,
			// overwriting the extra data; zero or missing values leave it untouched.
			int oldVal = PlayerPrefs.GetInt(def.DataString, 0);
			if (oldVal > 0)
				AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra[def.DataString].SetValue(oldVal);
		}
	}

	public static void DebugUnlockAll()
	{
		foreach (AchievementDef def in ms_achievementData)
		{
			def.DebugUnlock();
		}
	}
}
