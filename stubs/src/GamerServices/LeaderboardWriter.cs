// Stand-in for XNA 4.0's LeaderboardWriter (posts a signed-in gamer's ratings to Xbox LIVE
// leaderboards). The boards are held for the run: each keeps one rating per gamer, the best one
// posted (the higher on a score board, the lower on a time board).
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class LeaderboardWriter
    {
        internal static readonly Dictionary<LeaderboardIdentity, Dictionary<Gamer, long>> s_Boards =
            new Dictionary<LeaderboardIdentity, Dictionary<Gamer, long>>();

        private readonly Gamer m_Gamer;

        internal LeaderboardWriter(Gamer gamer)
        {
            m_Gamer = gamer;
        }

        /// <summary>
        /// The gamer's row on that board; setting its Rating posts it.
        /// </summary>
        public LeaderboardEntry GetLeaderboard(LeaderboardIdentity leaderboardId)
        {
            return new LeaderboardEntry(m_Gamer, leaderboardId);
        }

        internal static void Post(LeaderboardIdentity board, Gamer gamer, long lRating)
        {
            Dictionary<Gamer, long> ratings;
            if (!s_Boards.TryGetValue(board, out ratings))
            {
                ratings = new Dictionary<Gamer, long>();
                s_Boards.Add(board, ratings);
            }

            long lBest;
            if (ratings.TryGetValue(gamer, out lBest) &&
                (board.LowerIsBetter ? lBest <= lRating : lBest >= lRating))
            {
                return;
            }
            ratings[gamer] = lRating;
        }
    }
}
