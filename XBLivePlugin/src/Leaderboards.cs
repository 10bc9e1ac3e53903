/*
 * Connects an Xbox Live leaderboard service to RRGXBoxLiveBridge. The constructor installs
 * SubmitScore and GetScores as bridge delegates and hands the bridge the static list filled by
 * AddLeaderboard. Each request starts its service call on the UI thread and registers a completion
 * callback with AsyncOpsManager. The caller's callback then runs on the app thread after a
 * success, a failure or a thrown exception.
 */
using Microsoft.Xbox.Leaderboards;
using ValsaVia;
using System;
using System.Collections.Generic;
using Windows.Foundation;

namespace XBLivePlugin
{
    public sealed class Leaderboards
    {
        /// <summary>
        /// Static, so it is shared by every instance; AddLeaderboard appends without checking, so a
        /// repeated name or id gives two entries.
        /// </summary>
        static List<RRGXBoxLiveBridge.LeaderboardInfo> m_knownLeaderboards = new List<RRGXBoxLiveBridge.LeaderboardInfo>();

        LeaderboardService m_service;

        public Leaderboards()
        {
            m_service = new LeaderboardService();

            // Assigning the bridge delegates replaces any earlier ones, so the most recently
            // constructed instance handles all score and leaderboard requests.
            RRGXBoxLiveBridge._SubmitScore = SubmitScore;
            RRGXBoxLiveBridge._GetLeaderboard = GetScores;

            // The bridge receives the list itself on the app thread, not a copy made here.
            WindowsPlugin.RunOnAppThread(() => {
                RRGXBoxLiveBridge.Instance._ReceiveLeaderboards(m_knownLeaderboards);
            });
        }

        public static void AddLeaderboard(string name, uint id)
        {
            RRGXBoxLiveBridge.LeaderboardInfo info = new RRGXBoxLiveBridge.LeaderboardInfo();
            info.name = name;
            info.id = id;
            m_knownLeaderboards.Add(info);
        }

        /// <summary>
        /// The caller's callback gets no success flag: it runs on the app thread whether the post
        /// completed, failed or threw while being started, so the caller cannot tell these cases
        /// apart.
        /// </summary>
        private void SubmitScore(uint lbid, RRGXBoxLiveBridge.LeaderboardAggregation agg, long score, JALVANEXMetroBridge.MetroFuncNoArg onComplete)
        {
            WindowsPlugin.RunOnUIThread(() => {
                try
                {
                    // The bridge aggregation value is cast to the service enum by its numeric
                    // value, so the two enums must keep matching values.
                    IAsyncAction op = m_service.PostResultAsync(lbid, (LeaderboardAggregation)agg, score);
                    AsyncOpsManager.Instance.AddOp(op, (info) => {
                        if (info.Status != AsyncStatus.Completed)
                        {
                            Debug.LogError("Failed to submit score");
                        }

                        if (onComplete != null)
                        {
                            WindowsPlugin.RunOnAppThread(() => {
                                onComplete();
                            });
                        }
                    });

                } catch (Exception e)
                {
                    Debug.LogError("Failed to submit score: " + e.Message);
                    if (onComplete != null)
                    {
                        WindowsPlugin.RunOnAppThread(() => {
                            onComplete();
                        });
                    }
                }
            });
        }

        /// <summary>
        /// When no player is signed in, onComplete(null, null) runs at once on the calling thread
        /// rather than being posted to the app thread.
        /// </summary>
        private void GetScores(uint lbid, uint skipItems, uint numItems, RRGXBoxLiveBridge.GotLeaderboardsDelegate onComplete)
        {
            if (!LivePlugin.Instance.IsSignedIn)
            {
                onComplete(null, null);
                return;
            }

            WindowsPlugin.RunOnUIThread(() => {
                // A one-element stat column list holding 65534 is built for the request.
                List<uint> xpStatColumn = new List<uint>(1);
                xpStatColumn.Add(65534u);

                try
                {
                    IAsyncOperation<Leaderboard> op = m_service.GetLeaderboardAsync(skipItems, numItems, lbid, true, xpStatColumn, null);
                    AsyncOpsManager.Instance.AddOp(op, (info) =>
                    {
                        Debug.LogError("Leaderboard getLeaderboard returned, status: " + info.Status);
                        if (info.Status == AsyncStatus.Completed)
                        {
                            Leaderboard leaderboard = op.GetResults();
                            // Each service row becomes a bridge row with its gamertag, rank and
                            // attribute values copied in order; for example, a row with two
                            // attributes gives a scoresData of length 2.
                            RRGXBoxLiveBridge.LeaderBoardRow[] rows = new RRGXBoxLiveBridge.LeaderBoardRow[leaderboard.UserList.Count];
                            for (int i = 0; i < leaderboard.UserList.Count; ++i)
                            {
                                LeaderboardRow row = leaderboard.UserList[i];
                                RRGXBoxLiveBridge.LeaderBoardRow unityRow = new RRGXBoxLiveBridge.LeaderBoardRow();
                                unityRow.gamerTag = row.Gamertag;
                                unityRow.rank = row.Rank;
                                unityRow.scoresData = new string[row.Attributes.Count];

                                for (int j = 0; j < row.Attributes.Count; ++j)
                                {
                                    unityRow.scoresData[j] = row.Attributes[j].Value;
                                }
                                rows[i] = unityRow;
                            }

                            // When the service returns no row for the current user, a placeholder
                            // with an empty tag, rank uint.MaxValue and a single empty score is
                            // sent, so callers can test the rank instead of checking for null.
                            RRGXBoxLiveBridge.LeaderBoardRow playerRow = new RRGXBoxLiveBridge.LeaderBoardRow();
                            if (leaderboard.UserRow != null)
                            {
                                playerRow.gamerTag = leaderboard.UserRow.Gamertag;
                                playerRow.rank = leaderboard.UserRow.Rank;
                                playerRow.scoresData = new string[leaderboard.UserRow.Attributes.Count];
                                for (int j = 0; j < leaderboard.UserRow.Attributes.Count; ++j)
                                {
                                    playerRow.scoresData[j] = leaderboard.UserRow.Attributes[j].Value;
                                }
                            }
                            else
                            {
                                playerRow.gamerTag = "";
                                playerRow.rank = uint.MaxValue;
                                playerRow.scoresData = new string[1] { "" };
                            }

                            WindowsPlugin.RunOnAppThread(() => {
                                onComplete(rows, playerRow);
                            });
                        }
                        else
                        {
                            Debug.LogError("Failed to receive leaderboard");
                            WindowsPlugin.RunOnAppThread(() => {
                                onComplete(null, null);
                            });
                        }
                    });

                }
                catch (Exception e)
                {
                    // This catches exceptions thrown while the request is being started; failures
                    // reported through the operation status go to the else branch above.
                    Debug.LogError("Failed to receive leaderboard " + lbid + " exception: " + e.Message);
                    WindowsPlugin.RunOnAppThread(() => {
                        onComplete(null, null);
                    });
                }

                
            });
        }
    }

}
