// Stand-in for XNA 4.0's LeaderboardReader (reads a page of an Xbox LIVE leaderboard): reads the
// ratings posted during the run through LeaderboardWriter, ranked best first. The read completes
// on a later GamerServicesDispatcher.Update. A page always starts at the top of the board.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class LeaderboardReader
    {
        private readonly ReadOnlyCollection<LeaderboardEntry> m_Entries;
        private readonly int m_iTotalLeaderboardSize;

        private LeaderboardReader(LeaderboardIdentity id, int iPageSize)
        {
            List<LeaderboardEntry> page = new List<LeaderboardEntry>();

            Dictionary<Gamer, long> ratings;
            if (LeaderboardWriter.s_Boards.TryGetValue(id, out ratings))
            {
                IEnumerable<KeyValuePair<Gamer, long>> ranked = id.LowerIsBetter
                    ? ratings.OrderBy(kv => kv.Value)
                    : ratings.OrderByDescending(kv => kv.Value);

                foreach (KeyValuePair<Gamer, long> kv in ranked.Take(iPageSize))
                {
                    page.Add(new LeaderboardEntry(kv.Key, kv.Value, page.Count));
                }
                m_iTotalLeaderboardSize = ratings.Count;
            }

            m_Entries = new ReadOnlyCollection<LeaderboardEntry>(page);
        }

        /// <summary>
        /// The page starts at the top of the board; pivotGamer is not looked at (the game passes
        /// null).
        /// </summary>
        public static IAsyncResult BeginRead(LeaderboardIdentity leaderboardId, Gamer pivotGamer, int pageSize,
            AsyncCallback callback, object state)
        {
            return GamerServicesDispatcher.BeginOnUpdate(() => new LeaderboardReader(leaderboardId, pageSize), callback, state);
        }

        public static LeaderboardReader EndRead(IAsyncResult result)
        {
            return (LeaderboardReader)CAsyncResult.End(result);
        }

        public ReadOnlyCollection<LeaderboardEntry> Entries { get { return m_Entries; } }

        public bool CanPageUp { get { return false; } }

        public bool CanPageDown { get { return m_Entries.Count < m_iTotalLeaderboardSize; } }

        public int TotalLeaderboardSize { get { return m_iTotalLeaderboardSize; } }
    }
}
