// Stand-in for the Xbox Live SDK's leaderboards (Microsoft.Xbox.Leaderboards): scores are kept in data/xboxlive/leaderboard_<id>.txt and ranked from there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Windows.Foundation;
using WindowsPhone.Xbox;

namespace Microsoft.Xbox.Leaderboards
{
    /// <summary>How a posted score combines with the gamer's score already on the board.</summary>
    public enum LeaderboardAggregation
    {
        Add = 0,
        Replace = 1,
        Min = 2,
        Max = 3
    }

    public sealed class LeaderboardAttribute
    {
        internal LeaderboardAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    public sealed class LeaderboardRow
    {
        internal LeaderboardRow(string gamertag, uint rank, IReadOnlyList<LeaderboardAttribute> attributes)
        {
            Gamertag = gamertag;
            Rank = rank;
            Attributes = attributes;
        }

        public string Gamertag { get; private set; }

        /// <summary>1 for the best score.</summary>
        public uint Rank { get; private set; }

        /// <summary>The values of the columns asked for, in the order asked.</summary>
        public IReadOnlyList<LeaderboardAttribute> Attributes { get; private set; }
    }

    public sealed class Leaderboard
    {
        internal Leaderboard(IReadOnlyList<LeaderboardRow> userList, LeaderboardRow userRow)
        {
            UserList = userList;
            UserRow = userRow;
        }

        public IReadOnlyList<LeaderboardRow> UserList { get; private set; }

        /// <summary>The signed-in gamer's row; null when it was not asked for or they have no score on the board.</summary>
        public LeaderboardRow UserRow { get; private set; }
    }

    public sealed class LeaderboardService
    {
        /// <summary>The column id of a board's rating, the score that ranks it; a board here has no other column.</summary>
        internal const uint RatingColumn = 65534;

        /// <summary>Posts the signed-in gamer's score, combined with the one they have as the aggregation says.</summary>
        public IAsyncAction PostResultAsync(uint leaderboardId, LeaderboardAggregation aggregation, long score)
        {
            return AsyncAction.Run(delegate
            {
                UserIdentity me = XboxLiveServer.RequireSignedIn();
                if (!Enum.IsDefined(typeof(LeaderboardAggregation), aggregation))
                {
                    throw new ArgumentException("Not an aggregation: " + aggregation, "aggregation");
                }
                string file = BoardFile(leaderboardId);
                string xuid = XboxLiveServer.Text(me.Xuid);
                long kept;
                lock (XboxLiveServer.Sync)
                {
                    List<string[]> rows = XboxLiveServer.ReadRows(file);
                    string[] mine = rows.FirstOrDefault(r => r[0] == xuid);
                    if (mine == null)
                    {
                        kept = score;
                        rows.Add(new[] { xuid, me.Gamertag, "" });
                        mine = rows[rows.Count - 1];
                    }
                    else
                    {
                        kept = Combine(long.Parse(mine[2], CultureInfo.InvariantCulture), aggregation, score);
                    }
                    mine[1] = me.Gamertag;
                    mine[2] = kept.ToString(CultureInfo.InvariantCulture);
                    XboxLiveServer.WriteRows(file, rows);
                }
                Console.WriteLine("[Xbox] " + me.Gamertag + " posted " + score + " (" + aggregation + ") to leaderboard " + leaderboardId + "; the board keeps " + kept + ".");
            });
        }

        /// <summary>
        /// A page of the board, best score first (ties in the order they were first posted): maxItems rows
        /// from skipItems on. Each row's attributes are the columns asked for (none asked: the rating);
        /// includeUserRow adds the signed-in gamer's row.
        /// </summary>
        public IAsyncOperation<Leaderboard> GetLeaderboardAsync(uint skipItems, uint maxItems, uint leaderboardId, bool includeUserRow, IEnumerable<uint> columnIds, IEnumerable<ulong> xuids)
        {
            return AsyncOperation<Leaderboard>.Run(delegate
            {
                List<uint> columns = columnIds == null ? new List<uint>() : columnIds.ToList();
                if (columns.Count == 0)
                {
                    columns.Add(RatingColumn);
                }
                foreach (uint column in columns)
                {
                    if (column != RatingColumn)
                    {
                        throw new ArgumentException("Leaderboard " + leaderboardId + " has no column " + column + "; its one column is the rating, " + RatingColumn + ".", "columnIds");
                    }
                }

                var ranked = XboxLiveServer.ReadRows(BoardFile(leaderboardId))
                    .Select(r => new { Xuid = ulong.Parse(r[0], CultureInfo.InvariantCulture), Gamertag = r[1], Score = long.Parse(r[2], CultureInfo.InvariantCulture) })
                    .OrderByDescending(r => r.Score)
                    .Select((r, i) => new { r.Xuid, Row = new LeaderboardRow(r.Gamertag, (uint)(i + 1), columns.Select(c => new LeaderboardAttribute(r.Score.ToString(CultureInfo.InvariantCulture))).ToList()) })
                    .ToList();

                List<LeaderboardRow> page = XboxLiveServer.Page(ranked.Select(r => r.Row), skipItems, maxItems);

                LeaderboardRow userRow = null;
                UserIdentity me = XboxLiveServer.SignedIn;
                if (includeUserRow && me != null)
                {
                    userRow = ranked.Where(r => r.Xuid == me.Xuid).Select(r => r.Row).FirstOrDefault();
                }
                return new Leaderboard(page, userRow);
            });
        }

        private static long Combine(long current, LeaderboardAggregation aggregation, long score)
        {
            switch (aggregation)
            {
                case LeaderboardAggregation.Add:
                    return checked(current + score);
                case LeaderboardAggregation.Min:
                    return Math.Min(current, score);
                case LeaderboardAggregation.Max:
                    return Math.Max(current, score);
                default:
                    return score;
            }
        }

        private static string BoardFile(uint leaderboardId)
        {
            return "leaderboard_" + leaderboardId.ToString(CultureInfo.InvariantCulture) + ".txt";
        }
    }
}
