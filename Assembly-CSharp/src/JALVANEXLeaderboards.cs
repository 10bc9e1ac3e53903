/*
 * Gathers scores for each board from the providers registered under it, keeps them per board
 * sorted by descending score, and keeps the local player's best scores in player extra data.
 * CombineLeaderboards empties a board and asks its providers for scores, counting those that
 * answer later. Those providers add records through AddNewRec and report through
 * GetScoresComplete, and the last report sorts the board and raises m_UpdatesDone. SubmitHighScore
 * works the same way with m_submitCount and m_SubmitsDone. The window queries read the sorted
 * lists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using System.Runtime.CompilerServices;

//Handler for leaderboards.
public class JALVANEXLeaderboards : Singleton<JALVANEXLeaderboards>
{
    public const int MAX_FRIENDS = 100;
    public const float MAX_WAIT = 5f;
    
    public delegate void UpdateDoneDelegate();
    public UpdateDoneDelegate m_UpdatesDone;
    public UpdateDoneDelegate m_SubmitsDone;

	/// <summary>
	/// Outstanding fetch work: one unit per CombineLeaderboards call until its closing
	/// HandleScoresDone, plus one per provider whose GetScores returned true until that provider
	/// reports back.
	/// </summary>
	private int m_onlineUpdateCount;
	private float m_onlineUpdateTimestamp;

	private void SetOnlineUpdateCount(string tag, int diff)
	{
		m_onlineUpdateCount += diff;
		// Only increases stamp the time, so MAX_WAIT counts from the most recent start, not from
		// the last completion.
		if(diff > 0)
		{
			m_onlineUpdateTimestamp = Time.time;
		}
		Debug.Log("UpdateOnlineCount " + tag + ": " + m_onlineUpdateCount, "LB");
	}

    private int m_submitCount;
    public bool IsSubmitting { get { return (m_submitCount > 0); } }
    public bool IsUpdating { get { return (m_onlineUpdateCount > 0); } }

    /// <summary>
    /// Filled by Provider's constructor, so creating a provider is enough to include it in a
    /// board's fetches and submissions.
    /// </summary>
    internal Dictionary<string, List<Provider>> m_leaderboardProviders = new Dictionary<string, List<Provider>>();
    private HashSet<string> m_debugLBs = new HashSet<string>();
    
	public int m_numLastHighScores = 5;
	
    //Provider for Leaderboards
    public abstract class Provider
    {
		protected string m_lbName;
		public Provider(string lbname)
		{
			m_lbName = lbname;
			if (!Singleton<JALVANEXLeaderboards>.Instance.m_leaderboardProviders.ContainsKey(lbname))
			{
				Singleton<JALVANEXLeaderboards>.Instance.m_leaderboardProviders[lbname] = new List<Provider>();
			}
			Singleton<JALVANEXLeaderboards>.Instance.m_leaderboardProviders[lbname].Add(this);
		}

		public Provider(global::System.UIntPtr dummy) { }

        /// <summary>
        /// True means records will come later and GetScoresComplete will be called; the caller
        /// counts the provider as pending until then.
        /// </summary>
        public abstract bool GetScores();
		public abstract bool SubmitHighScore(int score);

		public abstract bool IsMe(PlayerRec rec);

		/// <summary>
		/// A local-player record beating the stored best (history slot 0) also enters the history.
		/// Records are appended unsorted; HandleScoresDone sorts them.
		/// </summary>
		protected void AddNewRec(PlayerRec rec)
		{
			JALVANEXLeaderboards leader = Singleton<JALVANEXLeaderboards>.Instance;

			if (rec.IsMe && rec.score > leader.GetMyHighscore(m_lbName))
			{
				leader.AddHighScore(m_lbName, rec.score);
			}

			leader.InsertScore(m_lbName, rec);
		}

	
			
		protected void OnSubmitDone(string lb)
		{
			if (lb != m_lbName)
			{
				return;
			}
			Singleton<JALVANEXLeaderboards>.Instance.SubmitDone(lb);
		}

		protected void OnSubmitFailed(string err)
		{
			Singleton<JALVANEXLeaderboards>.Instance.SubmitFailed(err);
		}

		/// <summary>
		/// Releases this provider's unit of the fetch count; whichever provider finishes last
		/// triggers the sort.
		/// </summary>
		protected void GetScoresComplete()
		{
			Singleton<JALVANEXLeaderboards>.Instance.HandleScoresDone(m_lbName);
		}
    }

    /// <summary>
    /// Created once per board in QA builds. GetScores and SubmitHighScore return false, so neither
    /// counter ever waits on it.
    /// </summary>
    public class RRGLB_Debug : Provider
    {
        public RRGLB_Debug(string lb) : base(lb)
        {
        }

        public static string m_debugBoardID = string.Empty;

        public override bool GetScores()
        {
            return false;
        }

        public override bool SubmitHighScore(int score)
        {
            return false;
        }


        public override bool IsMe(PlayerRec rec)
        {
            return false;
        }
        #region Debug Scores
        private void DebugScores(string lb)
        {
            GameObject go = new GameObject("debug_" + lb);
            MonoBehaviour mo = go.AddComponent<MonoBehaviour>();

            mo.StartCoroutine(DebugScoresResult(lb, mo));
            
        }
        /// <summary>
        /// Waits one second of real time, then adds 25 records with falling random scores, each
        /// drawn from half the previous score up to but not including it, starting below 999999.
        /// The record at index 5 may raise the stored best and sets the 'ME!' score one point above
        /// itself; that record is added with rank 0 when positive.
        /// </summary>
        public IEnumerator  DebugScoresResult(string lb, MonoBehaviour mo)
        {
            float start = JALVANEXTime.realtimeSinceStartup;
            while (JALVANEXTime.realtimeSinceStartup - start < 1.0)
            {
                yield return 1;
            }
            int targetPos = 5;
            int myscore = Singleton<JALVANEXLeaderboards>.Instance.GetMyHighscore(lb);

            int lastScore = 999999;
            for (int i = 0; i < 25; i++)
            {
                PlayerRec rec = new PlayerRec();
                rec.rank = i + 1;
                rec.provider = this;
                rec.score = UnityEngine.Random.Range(lastScore/2, lastScore);
                lastScore = rec.score;

                if (i == targetPos)
                {
                    if (rec.score > Singleton<JALVANEXLeaderboards>.Instance.GetMyHighscore(lb))
                    {
                        Singleton<JALVANEXLeaderboards>.Instance.AddHighScore(lb, rec.score);
                    }
                    myscore = rec.score + 1;
                }

                rec.displayName = "test dude " + i;

                Debug.Log("debug SCORE: " + rec.displayName + " / " + rec.score, "LB");
                AddNewRec(rec);
            }

            if (myscore > 0)
            {
                PlayerRec rec = new PlayerRec();
                rec.rank = 0;
                rec.provider = this;
                rec.score = myscore;
                rec.displayName = "ME!";
                AddNewRec(rec);
            }

            GetScoresComplete();

            UnityEngine.Object.Destroy(mo.gameObject);
            
        }

        #endregion

        private IEnumerator DebugSubmitScore(int score, string lb)
        {
            float start = JALVANEXTime.realtimeSinceStartup;
            while (JALVANEXTime.realtimeSinceStartup - start < 1.0)
            {
                yield return 1;
            }



            
            OnSubmitDone(lb);
            yield break;
        }

    }
	public class PlayerRec
    {
        public int rank;
        public string displayName;
        public string id;
		public int score;
		public Provider provider;

		public bool IsMe
		{
			get { return provider.IsMe(this); }
	}
		/// <summary>
		/// Rank is zero-padded to three digits, so rank 7 with score 1200 reads '007. name   1200'.
		/// </summary>
		public override string ToString ()
		{
			return rank.ToString("000") + ". " + displayName + "   " + score;
		}
	}

    /// <summary>
    /// A null list marks a board cleared or being refilled; InsertScore recreates it on the first
    /// new record.
    /// </summary>
    public Dictionary<string,List<PlayerRec>> m_leaderboards =
        new Dictionary<string, List<PlayerRec>>();

	public void Clear(string boardid)
	{
		m_leaderboards[boardid] = null;
	}

	/// <summary>
	/// An outstanding count older than MAX_WAIT is dropped and a younger one only logged; a
	/// negative one is zeroed. The unit taken here is given back by the closing HandleScoresDone,
	/// which finishes the fetch at once when no provider is pending. Example: two providers
	/// returning true raise the count from 1 to 3, the closing call lowers it to 2, and the last
	/// provider's report reaches 0.
	/// </summary>
	public void CombineLeaderboards(string boardid, bool bFriendsOnly)
	{
		if (m_onlineUpdateCount > 0)
		{
			if (Time.time - m_onlineUpdateTimestamp > MAX_WAIT)
			{
				SetOnlineUpdateCount("Force resetting to 0", -m_onlineUpdateCount);
			}
			else
			{
				Debug.LogError("ERR: leaderboard online activity is happening, you're trying to do too much shit at once. " + m_onlineUpdateCount);
			}
		}
		if (m_onlineUpdateCount < 0)
		{
			SetOnlineUpdateCount("Reset negative", -m_onlineUpdateCount);
		}

		SetOnlineUpdateCount("Wrap combine LB", 1);
		Debug.Log("Filling leaderboard: " + boardid, "LB");
		m_leaderboards[boardid] = null;

		if (JALVANEXMiscTools.IsQABuild() && !m_debugLBs.Contains(boardid))
		{
			new RRGLB_Debug(boardid);
			m_debugLBs.Add(boardid);
		}

		if (m_leaderboardProviders.ContainsKey(boardid))
		{
			foreach (Provider p in m_leaderboardProviders[boardid])
			{
				if (p.GetScores())
				{
					SetOnlineUpdateCount("Provider Update: " + p.GetType().ToString(), 1);
				}
			}
		}

		HandleScoresDone(boardid);
	}

	private void InsertScore(string lb, PlayerRec newRec)
	{
		if (!m_leaderboards.ContainsKey(lb) || m_leaderboards[lb] == null)
		{
			m_leaderboards[lb] = new List<PlayerRec>();
		}
		m_leaderboards[lb].Add(newRec);
	}

	public void StartOverClosestScores()
	{
	}
	

    /// <summary>
    /// Gets the closest single score to you.
    /// </summary>
    public PlayerRec FindNextClosestScore(string leaderboard, int score)
    {
        if (!m_leaderboards.ContainsKey(leaderboard) || m_leaderboards[leaderboard] == null)
            return null; 

        List<PlayerRec> recs = m_leaderboards[leaderboard];

        // Relies on the descending sort: firstIndex is the first record at or below score, so the
        // one before it is the lowest score above it. Example: scores 900, 700, 500 with score 600
        // give firstIndex 2 and return 700; score 950 returns null; score 400 returns 500.
        int firstIndex = 0;

        for (firstIndex = 0; firstIndex < recs.Count; firstIndex++)
        {
            if (recs[firstIndex].score <= score)
                break;
        }

        // Falls back to the lowest record when no score is at or below the given one, or when even
        // the last is above it; none is above a score at or over the top one.
        if (firstIndex >= recs.Count || recs[recs.Count-1].score > score)
        {
            return recs[recs.Count - 1];
        }


        return firstIndex > 0 ? recs[firstIndex-1] : null;
    }

    private static int ComparePlayerRecs(PlayerRec x, PlayerRec y)
    {
        return y.score.CompareTo(x.score);
    }

    /// <summary>
    /// Only the call that brings the count to zero or below sorts the board it names and raises
    /// m_UpdatesDone.
    /// </summary>
    internal void HandleScoresDone(string lb)
    {
		SetOnlineUpdateCount("HandleScoresDone", -1);
		if (m_onlineUpdateCount > 0)
		{
			return;
		}



		if (m_leaderboards.ContainsKey(lb) && m_leaderboards[lb] != null)
		{
			m_leaderboards[lb].Sort(ComparePlayerRecs);
		}

		Debug.Log("Calling updated done " + lb, "LB");
		if (m_UpdatesDone != null)
		{
			m_UpdatesDone();
		}
		Debug.Log("Done Calling updated done", "LB");
    }

    /// <summary>
    /// Retrieves the player's highscore. Generally good enough.
    /// </summary>
    public int GetMyHighscore(int leaderboard)
    {
        return GetMyHighscore(leaderboard.ToString());
    }

	public int GetMyHighscore(string leaderboard)
	{
		return JALVANEXPlayer.Instance.PlayerExtra[GetLBKey(leaderboard, 0)].AsInt();
	}

	/// <summary>
	/// Inserts score into the descending history, shifting lower entries down one slot and dropping
	/// the last; a tie goes above the equal entry. nextScore stays -1 until the insertion point,
	/// then carries each displaced value. Example: 900, 700, 500, 300, 100 with 600 becomes 900,
	/// 700, 600, 500, 300.
	/// </summary>
	private void AddHighScore(string leaderboard, int score)
	{
		int nextScore = -1;
		for (int i = 0; i < m_numLastHighScores; i++)
		{
			int cur = JALVANEXPlayer.Instance.PlayerExtra[GetLBKey(leaderboard, i)].AsInt();
			if (nextScore >= 0)
			{
				JALVANEXPlayer.Instance.PlayerExtra[GetLBKey(leaderboard, i)].SetValue(nextScore);
				nextScore = cur;
			}
			else if (score >= cur)
			{
				nextScore = cur;
				JALVANEXPlayer.Instance.PlayerExtra[GetLBKey(leaderboard, i)].SetValue(score);
			}
		}
	}

	public int[] GetHighScoresHistory(string lb)
	{
		int[] scores = new int[m_numLastHighScores];
		for (int i = 0; i < m_numLastHighScores; i++)
		{
			scores[i] = JALVANEXPlayer.Instance.PlayerExtra[GetLBKey(lb, i)].AsInt();
		}
		return scores;
	}

	private string GetLBKey(string leaderboard, int history)
	{
		return "lb_" + leaderboard + "_" + history;
	}

    public bool SubmitHighScore(string leaderboard, int score)
    {

		AddHighScore(leaderboard, score);

		if (m_leaderboardProviders.ContainsKey(leaderboard))
		{
			foreach (Provider p in m_leaderboardProviders[leaderboard])
			{
				if (p.SubmitHighScore(score))
				{
					m_submitCount++;
				}
			}
		}








        // With no provider submitting, SubmitDone is called directly so listeners still fire; the
        // count is raised first so it comes back to 0.
        if (m_submitCount <= 0)
        {
            m_submitCount++;
            SubmitDone(leaderboard);
        }
        return true;
    }

    internal void SubmitDone(string lb)
    {
        m_submitCount--;
        Debug.Log("Submit done: " + lb + " count: " + m_submitCount, "LB");
        if (m_submitCount <= 0 && m_SubmitsDone != null)
        {
            m_SubmitsDone();
        }
    }

    /// <summary>
    /// A failure ends a submission just as SubmitDone does, so m_SubmitsDone listeners cannot tell
    /// the two apart.
    /// </summary>
    private void SubmitFailed(string err)
    {
        m_submitCount--;
        Debug.LogError("Submit FAILED: " + err + " count: " + m_submitCount);
        if (m_submitCount <= 0 && m_SubmitsDone != null)
        {
            m_SubmitsDone();
        }
    }

    /// <summary>
    /// Returns up to n records starting n/2 places above idx.
    /// </summary>
    public List<PlayerRec> GetNAroundRecord(string lb, int idx, int n)
    {
		List<PlayerRec> lbScore = m_leaderboards.SafeGet(lb);
		if (lbScore == null)
		{
			return null;
		}

        List<PlayerRec> recs = new List<PlayerRec>();

		// Example: idx 10 with n 5 starts at 8 and returns records 8 to 12; idx 1 starts at 0; the
		// window is cut at the list's end.
		int start = Mathf.Max(0, idx - (n / 2));
        for (int i = start; i < start + n && i < lbScore.Count; i++)
        {
            recs.Add(lbScore[i]);
        }

            
        return recs;
    }

    /// <summary>
    /// pos is where score would rank: the first record at or below it, or the list length when
    /// every record is higher.
    /// </summary>
    public List<PlayerRec> GetNAroundScore(string lb, int n, int score)
    {
        if (!m_leaderboards.ContainsKey(lb) || m_leaderboards[lb] == null)
        {
            Debug.LogError("Could not find leaderboard: " + lb);
            return null;
        }

        List<PlayerRec> lbScore = m_leaderboards[lb];

        int pos = 0;
        for (pos = 0; pos < lbScore.Count; pos++)
        {
            if (lbScore[pos].score <= score)
                break;
        }

        return GetNAroundRecord(lb, pos, n);

    }

	private int FindMe(string lb)
	{
		if (m_leaderboards.ContainsKey(lb) && m_leaderboards[lb] != null)
		{
			List<PlayerRec> lbScore = m_leaderboards[lb];
			for (int i=0; i<lbScore.Count; i++)
			{
				PlayerRec rec = lbScore[i];
				if (rec.IsMe)
				{
					return i;
				}
			}
		}
		return -1;
	}
    
    /// <summary>
    /// A board that is present but cleared gives -1 from FindMe and then null from GetNAroundScore.
    /// Without a player record the window centres on where the stored best would rank.
    /// </summary>
    public List<PlayerRec> GetNAroundMe(string lb, int n)
    {
        if (!m_leaderboards.ContainsKey(lb))
        {
            Debug.LogError("Could not find leaderboard: " + lb);
            return null;
        }

		int pos = FindMe(lb);
		if (pos < 0)
		{
			int score = GetMyHighscore(lb); 
			Debug.Log("my score: " + score, "LB");
            return GetNAroundScore(lb, n, score);
		}
		return GetNAroundRecord(lb, pos, n);
    }

    public List<PlayerRec> GetTop(string lb, int n)
    {
        return GetNAroundRecord(lb, 0, n);
    }

	public void DebugShowScores(string lbid)
	{
		if (m_leaderboards.ContainsKey(lbid) && m_leaderboards[lbid] != null)
		{
			List<PlayerRec> list = m_leaderboards[lbid];
			for (int i=0; i<list.Count; i++)
			{
				Debug.Log((i+1).ToString() + ". " + list[i].displayName + "  :  " + list[i].score, "LB");
			}
		}
		else
		{
			Debug.LogError("No lb \"" + lbid + "\" found");
		}
	}
}
