// Stand-in for XNA 4.0's LeaderboardReader (reads a page of an Xbox LIVE leaderboard): reads the
// ratings posted during the run through LeaderboardWriter, ranked best first. The read completes
// on a later GamerServicesDispatcher.Update.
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
        private readonly int m_iPageStart;

        private LeaderboardReader(LeaderboardIdentity id, int iPageStart, int iPageSize)
        {
            List<LeaderboardEntry> page = new List<LeaderboardEntry>();

            Dictionary<Gamer, long> ratings;
            if (LeaderboardWriter.s_Boards.TryGetValue(id, out ratings))
            {
                IEnumerable<KeyValuePair<Gamer, long>> ranked = id.LowerIsBetter
                    ? ratings.OrderBy(kv => kv.Value)
                    : ratings.OrderByDescending(kv => kv.Value);

                foreach (KeyValuePair<Gamer, long> kv in ranked.Skip(iPageStart).Take(iPageSize))
                {
                    page.Add(new LeaderboardEntry(kv.Key, kv.Value, iPageStart + page.Count));
                }
                m_iTotalLeaderboardSize = ratings.Count;
            }

            m_Entries = new ReadOnlyCollection<LeaderboardEntry>(page);
            m_iPageStart = iPageStart;
        }

        /// <summary>
        /// The page starts at rank pageStart, counted from 0 at the top of the board.
        /// </summary>
        public static IAsyncResult BeginRead(LeaderboardIdentity leaderboardId, int pageStart, int pageSize,
            AsyncCallback callback, object state)
        {
            return GamerServicesDispatcher.BeginOnUpdate(() => new LeaderboardReader(leaderboardId, pageStart, pageSize), callback, state);
        }

        public static LeaderboardReader EndRead(IAsyncResult result)
        {
            return (LeaderboardReader)CAsyncResult.End(result);
        }

        public ReadOnlyCollection<LeaderboardEntry> Entries { get { return m_Entries; } }

        public bool CanPageUp { get { return m_iPageStart > 0; } }

        public bool CanPageDown { get { return m_iPageStart + m_Entries.Count < m_iTotalLeaderboardSize; } }

        public int TotalLeaderboardSize { get { return m_iTotalLeaderboardSize; } }
    }
}
