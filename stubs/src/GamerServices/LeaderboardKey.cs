// Stand-in for XNA 4.0's LeaderboardKey (what an Xbox LIVE leaderboard tracks). A score board
// ranks the higher rating first; a time board ranks the lower (faster) rating first.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum LeaderboardKey
    {
        BestScoreLifeTime,
        BestTimeLifeTime
    }
}
