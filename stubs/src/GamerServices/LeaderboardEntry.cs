// Stand-in for XNA 4.0's LeaderboardEntry (one gamer's row on an Xbox LIVE leaderboard). A row
// read by LeaderboardReader carries the gamer, the rating and the "Rank" column. A row got from
// LeaderboardWriter.GetLeaderboard posts to its board when its Rating is set.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class LeaderboardEntry
    {
        private readonly Gamer m_Gamer;
        private readonly PropertyDictionary m_Columns;
        private readonly bool m_bWritable;
        private readonly LeaderboardIdentity m_Board;
        private long m_lRating;

        internal LeaderboardEntry(Gamer gamer, long lRating, int iRank)
        {
            m_Gamer = gamer;
            m_lRating = lRating;
            m_Columns = new PropertyDictionary();
            m_Columns.SetValue("Rank", iRank);
        }

        internal LeaderboardEntry(Gamer gamer, LeaderboardIdentity board)
        {
            m_Gamer = gamer;
            m_Board = board;
            m_bWritable = true;
        }

        public Gamer Gamer { get { return m_Gamer; } }

        public PropertyDictionary Columns { get { return m_Columns; } }

        public long Rating
        {
            get { return m_lRating; }
            set
            {
                m_lRating = value;
                if (m_bWritable)
                {
                    LeaderboardWriter.Post(m_Board, m_Gamer, value);
                }
            }
        }
    }
}
