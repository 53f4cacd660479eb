// Stand-in for XNA 4.0's LeaderboardIdentity (names one Xbox LIVE leaderboard): a key and a game
// mode. Two identities made from the same key and mode name the same board.
namespace Microsoft.Xna.Framework.GamerServices
{
    public struct LeaderboardIdentity
    {
        private LeaderboardKey m_eKey;
        private int m_iGameMode;

        public static LeaderboardIdentity Create(LeaderboardKey key, int gameMode)
        {
            LeaderboardIdentity id = new LeaderboardIdentity();
            id.m_eKey = key;
            id.m_iGameMode = gameMode;
            return id;
        }

        /// <summary>
        /// Time boards rank the lower rating first.
        /// </summary>
        internal bool LowerIsBetter { get { return m_eKey == LeaderboardKey.BestTimeLifeTime; } }
    }
}
