/*
 * Pairs a leaderboard key with a game mode number; CStats builds a LeaderboardIdentity from the
 * two to read and write scores.
 */
using Microsoft.Xna.Framework.GamerServices;

namespace TwoDeeXNA
{
    public class CBoardDef
    {
        public LeaderboardKey Key;
        public int GameMode;

        public CBoardDef()
        {
        }

        public CBoardDef(LeaderboardKey key, int gameMode)
        {
            Key = key;
            GameMode = gameMode;
        }
    }
}
