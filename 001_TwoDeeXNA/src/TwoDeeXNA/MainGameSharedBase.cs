using Microsoft.Xna.Framework;

namespace TwoDeeXNA
{
    /// <summary>
    /// What the engine needs of the game that hosts it. The game's own class overrides these and
    /// sets Instance.
    /// </summary>
    public class MainGameSharedBase
    {
        public static MainGameSharedBase Instance = null;

        public virtual void Exit()
        {
        }

        public virtual bool IsActive()
        {
            return true;
        }

        public virtual PlayerIndex GetActivePlayerIndex()
        {
            return PlayerIndex.One;
        }
    }
}
