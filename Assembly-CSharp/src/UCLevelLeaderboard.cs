using System;
using System.Collections.Generic;
using System.Linq;
using EZData;
using UnityEngine;
using Bitrave;
using Bitrave.Azure;

public class UCLevelLeaderboard : JALVANEXLeaderboards.Provider
{
    private Scores m_currScore = null;

    public UCLevelLeaderboard(string lb) : base(lb) { }

    public override bool GetScores()
    {
        if (UCOnlinePlayer.Instance.CurrentPlayer != null)
        {
            long? id = UCOnlinePlayer.Instance.CurrentPlayer.Id;
            if (!id.HasValue)
            {
                return false;
            }

            Dictionary<long, UCOnlinePlayer.Player> friends = UCOnlinePlayer.Instance.m_friends;

            if (UCOnlinePlayer.Instance.m_friends == null || UCOnlinePlayer.Instance.m_friends.Count == 0)
            {
                return false;
            }

            // Friend ids are joined into one filter value for the server query; an empty friend
            // list never reaches here because of the check above.
            string friendsIn = UCOnlinePlayer.Build_SQLIN_string(UCOnlinePlayer.Instance.m_friends, (object o) => { return ((KeyValuePair<long, UCOnlinePlayer.Player>)o).Key.ToString(); });


			Dictionary<string, string> filters = new Dictionary<string, string>();
			filters["friends"] = friendsIn;
			filters["lb"] = m_lbName;

            UCOnlinePlayer.Instance.AzureInstance.Read<Scores>((AzureResponse<List<Scores>> response) =>
            {
                // Check if the response was successful.
                if (response.Status == AzureResponseStatus.Success)
                {
                    // Add got high scores from Azure

                    for (int i = 0; i < response.ResponseData.Count; ++i)
                    {
                        Scores s = response.ResponseData[i];
 
                        JALVANEXLeaderboards.PlayerRec rec = new JALVANEXLeaderboards.PlayerRec();
                        rec.provider = this;
                        rec.score = (int)s.HighScore;
                        // Throws if the backend returns a score for a player missing from the
                        // friends dictionary captured when the request was made.
                        rec.displayName = friends[s.PlayerId].playerName; // lookup from friends
                        rec.id = s.PlayerId.ToString();
                        // Rank is the position in the response order, so it is only meaningful if
                        // the backend returns scores already sorted.
                        rec.rank = i + 1; // don't have online rank

                        // record our friend
                        AddNewRec(rec);

                        // is my score?
                        if (m_currScore == null || m_currScore.PlayerId != id)
                        {   // curr to compare
                            if (s.PlayerId == id)
                            {
                                // get curr score
                                m_currScore = s;
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogError("Failed to get scores: " + response.Error.Message);
                }

                // Called on failure as well, so listeners always learn the fetch ended even with
                // no new records.
                GetScoresComplete();
            }, filters);

            return true;
        }

        return false;
    }

    public override bool SubmitHighScore(int score)
    {
        UCOnlinePlayer.Player me = UCOnlinePlayer.Instance.CurrentPlayer;
        if (me != null)
        {
            // Replaces the cached current score before the insert finishes, so a later read
            // compares against this unsaved row.
            m_currScore = new Scores
            {
                PlayerId = (int)me.Id.Value,
                HighScore = score,
                LBName = m_lbName,
            };

            UCOnlinePlayer.Instance.AzureInstance.Insert<Scores>(m_currScore, (string error) =>
            {
                if (!string.IsNullOrEmpty(error))
                {
                    Debug.LogError(error);
                }

                // Runs whether or not the insert failed, so callers cannot tell success from the
                // callback alone.
                OnSubmitDone(m_lbName);
            }, null);

            return true;
        }

        return false;
    }

    public override bool IsMe(JALVANEXLeaderboards.PlayerRec rec)
    {
        UCOnlinePlayer.Player me = UCOnlinePlayer.Instance.CurrentPlayer;
        if (me != null && me.Id.HasValue)
        {
            // Records carry the player id as a string, so the match depends on both sides
            // formatting the number the same way.
            if (rec.id == me.Id.ToString())
            {
                return true;
            }
        }

        return false;
    }

    public static void RestoreLocalScores(bool takingOverPlayer)
    {
        // after local album erase, restore for this online player
        // get online

        UCOnlinePlayer.Player me = UCOnlinePlayer.Instance.CurrentPlayer;
        if (me == null)
        {
            return;
        }

        Dictionary<string, string> filters = null;
        UCOnlinePlayer.Instance.AzureInstance.Where((Scores x) => x.PlayerId == me.Id, (AzureResponse<List<Scores>> response) =>
        {
            // Check if the response was successful.
            if (response.Status == AzureResponseStatus.Success)
            {
                // Note that the results variable may contain zero results if the user has not
                // logged in and populated the Azure Mobile Apps backend db using this client and
                // the backend does not provide any default high scores.
                List<Scores> results = response.ResponseData;

                // restore overall score
                EZData.Collection<LevelContext> LevelCollection = SingletonResource<LevelsManager>.Instance.GetContext().LevelCollection;

                HashSet<int> levelsCompleted = new HashSet<int>();

                int totalScore = 0;

                foreach (Scores score in results)
                {
                    // get level num from lb name "LB_0"
                    string lbStr = score.LBName.Length > 3 ? score.LBName.Substring(3) : "-1";
                    int levelIdx;
                    if (Int32.TryParse(lbStr, out levelIdx))
                    {
                        LevelContext iC = LevelCollection.GetItem(levelIdx);
                        if (iC != null)
                        {
                            // mark off levels completed
                            if (takingOverPlayer)
                            {
                                levelsCompleted.Add(levelIdx);
                            }

                            // Whichever side holds the higher score wins: a higher local score is
                            // pushed up, otherwise the online score and its stars overwrite the
                            // local level.
                            if ((int)score.HighScore < iC.P_Score)
                            {
                                // update azure
                                Singleton<JALVANEXLeaderboards>.Instance.SubmitHighScore(score.LBName, iC.P_Score);
                            }
                            else
                            {
                                // azure to local
                                iC.P_Score = (int)score.HighScore;
                                iC.P_NumStars = iC.CalcStars((int)score.HighScore);
                            }

                            // overall local score
                            if (takingOverPlayer)
                            {
                                // The total is only built when taking over a player; otherwise
                                // only per-level scores are merged and the overall entry is left
                                // untouched.
                                totalScore += iC.P_Score;
                            }
                        }
                    }
                }

                // only complete those levels completed when albums take over
                if (takingOverPlayer)
                {
                    // for logged in player, sets :
                    //      - overall score 
                    //      - scores for levels completed

                    int playerLastLevel = UCOnlinePlayer.Instance.CurrentPlayer.lastLevel;

                    // for levels not complete, set to 0
                    for (int l = 0; l <= playerLastLevel; ++l)
                    {
                        // Levels up to the player's last level with no online score still count
                        // toward the total and are submitted with their local score, which may be
                        // zero.
                        if (!levelsCompleted.Contains(l))
                        {
                            LevelContext iC = LevelCollection.GetItem(l);

                            // update azure
                            Singleton<JALVANEXLeaderboards>.Instance.SubmitHighScore(LevelsManager.GetLeaderboardNameFor(l), iC.P_Score);

                            // overall
                            totalScore += iC.P_Score;
                        }
                    }

                    // now update overall individual scores on azure and local
                    Singleton<JALVANEXLeaderboards>.Instance.SubmitHighScore(UC_GameInfo.kLB_Overall, totalScore);
                }
            }
            else
            {
                Debug.LogError("Failed to get Scores (restore): " + response.Error.Message);
            }
        }, filters);
    }

    // azure schema
    private class Scores
    {
        /// <summary>
        /// Assigned by the backend; null until the row is stored.
        /// </summary>
        public long? Id { get; set; }       // system
        public long PlayerId { get; set; }
        public string LBName { get; set; }       // LB_0 - scores for levels, APP - overall score
        public long HighScore { get; set; }


        public Scores() { }
    }
}
