/*
 * Leaderboard sources for Facebook and Xbox Live that plug into JALVANEXLeaderboards. Each one
 * fetches scores asynchronously, turns each row into a PlayerRec added with AddNewRec, and calls
 * GetScoresComplete when done, including on error. GetScores and SubmitHighScore return false when
 * the service cannot take the request, such as when signed out. The Xbox source first needs the
 * service's name-to-ID list, which it loads from a static event.
 */
using System;
using System.Collections.Generic;

public class RRGLB_Facebook : JALVANEXLeaderboards.Provider
{
	private static RRGLB_Facebook ms_single;
		
	public RRGLB_Facebook(string lb)
		:base(lb)
	{
		// A second instance logs an error but still replaces the stored one.
		if (ms_single != null)
		{
			Debug.LogError("INVALID.. fb only supports 1 leaderboard");
		}
		
		ms_single = this;
	}
	
	public override bool GetScores()
	{	
	 	if (JALVANEXFacebook.Instance.IsLoggedIn())
		{
			JALVANEXFacebook.Instance.getScores(FBScoresLoaded);
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public override bool SubmitHighScore(int score)
	{
	 	   if (JALVANEXFacebook.Instance.IsLoggedIn())
        {
            // Posts the highscore the leaderboards singleton holds for this board, and reports
            // completion even when the post fails.
            JALVANEXFacebook.Instance.postScore(
                Singleton<JALVANEXLeaderboards>.Instance.GetMyHighscore(m_lbName), 
                (errString) =>
                {
				    if (errString != null)
				    {
					    Debug.LogError("FB score post failed: " + errString);
				    }
		            
				    OnSubmitDone(m_lbName);
				}
                
                );

            return true;
        }
		
		return false;
	}
	
	public override bool IsMe(JALVANEXLeaderboards.PlayerRec rec)
	{
		if (JALVANEXFacebook.Instance.CurrentUser != null)
		{
			return (rec.id == JALVANEXFacebook.Instance.CurrentUser.m_id);
		}
		
		return false;
	}
	
	/// <summary>
	/// Each entry must be a map with a "user" map holding "name" and "id", and a "score" boxed as a
	/// double, which is cut down to float and then int. Rank follows list order, starting at 1.
	/// </summary>
	private void FBScoresLoaded(string err, List<object> scores)
	{
		if (err != null)
		{
			Debug.LogError("FB scores err: " + err);
			GetScoresComplete();
			return;
		}
		Debug.Log("FB scores received","FB");


        for (int i = 0; i < scores.Count; i++)
        {
			Dictionary<string, object> dict = scores[i] as Dictionary<string, object>;

            var userDict = DictionarySafeExtensions.SafeGet(dict, "user") as Dictionary<string, object>;
			
			Single f = (Single)(double)DictionarySafeExtensions.SafeGet(dict, "score");
			
			string name = DictionarySafeExtensions.SafeGetString(userDict, "name");
			string id = DictionarySafeExtensions.SafeGetString(userDict,"id");
			
			JALVANEXLeaderboards.PlayerRec rec = new JALVANEXLeaderboards.PlayerRec();
					
			rec.provider = this;
			rec.score = (int)f;
			rec.displayName =name;
			rec.id = id;
			rec.rank = i + 1;
			AddNewRec(rec);				


        }
		
		GetScoresComplete();
	}
    public RRGLB_Facebook(global::System.UIntPtr dummy) : base(dummy)
    {
    }
}


public class RRGLB_XBL : JALVANEXLeaderboards.Provider
{
	/// <summary>
	/// Passed to the service with each submitted score.
	/// </summary>
	RRGXBoxLiveBridge.LeaderboardAggregation m_aggregateMethod = RRGXBoxLiveBridge.LeaderboardAggregation.Invalid;
	Dictionary<string,uint> m_XBLNameToID = new Dictionary<string, uint>();
	
	
	public RRGLB_XBL(string lbname, RRGXBoxLiveBridge.LeaderboardAggregation agg)
		:base(lbname)
	{
		m_aggregateMethod = agg;
		
		// Subscribes for later updates and, when boards are already loaded, fills the map at once
		// so early calls work.
		RRGXBoxLiveBridge.OnReceiveLeaderboards += OnXBLReceivedLBs;
		if (AutoCreatedSingleton<RRGXBoxLiveBridge>.Exists() &&
			AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Leaderboards != null && 
			AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.Leaderboards.Length > 0)
		{
			OnXBLReceivedLBs();
		}
	}
	
	public override bool GetScores()
	{
		// Returns false until the name-to-ID map holds this board.
		if (m_XBLNameToID != null && m_XBLNameToID.ContainsKey(m_lbName))
		{
			RRGXBoxLiveBridge.Instance.GetLeaderboard(
				m_XBLNameToID[m_lbName],
				0,
				100,
				OnLeaderboardLoaded);
			return true;
		}

		return false;
	}
	
	public override bool SubmitHighScore(int score)
	{
		if (!RRGXBoxLiveBridge.Instance.IsSignedIn)
		{
			return false;
		}
		
		if (m_XBLNameToID.ContainsKey(m_lbName))
		{
			RRGXBoxLiveBridge.Instance.SubmitScore(m_XBLNameToID[m_lbName],m_aggregateMethod, score,
				()=>
				{
					OnSubmitDone(m_lbName);
				}
				);

	
		}
		else
		{
			return false;
		}
		 
		return true;
	}
	
	public override bool IsMe(JALVANEXLeaderboards.PlayerRec rec)
	{
		return (rec.id == RRGXBoxLiveBridge.Instance.GamerTag) ;
	}
	
	/// <summary>
	/// Adds or overwrites entries, so boards from earlier loads stay in the map.
	/// </summary>
	private void OnXBLReceivedLBs()
	{
		foreach(RRGXBoxLiveBridge.LeaderboardInfo lb in RRGXBoxLiveBridge.Instance.Leaderboards)
		{
			m_XBLNameToID[lb.name] = lb.id;
		}
	}
	
	
	private void OnLeaderboardLoaded(RRGXBoxLiveBridge.LeaderBoardRow[] rows, RRGXBoxLiveBridge.LeaderBoardRow playerRow)
	{
		if (rows != null)
		{
			foreach(RRGXBoxLiveBridge.LeaderBoardRow row in rows)
			{
				Debug.Log("XBL SCORE: " + row.gamerTag  + " / " + row.scoresData[0],"LB");

				JALVANEXLeaderboards.PlayerRec rec = new JALVANEXLeaderboards.PlayerRec();
					
				rec.provider = this;
				// The first score column is the score, and text that fails to parse gives 0. The
				// gamertag serves as the ID, which IsMe compares against.
				int.TryParse(row.scoresData[0], out rec.score);
				rec.displayName = row.gamerTag;
				rec.id = row.gamerTag;
				rec.rank = (int)row.rank;
				AddNewRec(rec);			
			}
		}
		
		GetScoresComplete();
	}
    public RRGLB_XBL(global::System.UIntPtr dummy) : base(dummy)
    {
    }
}
