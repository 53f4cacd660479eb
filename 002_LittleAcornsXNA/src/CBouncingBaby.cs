using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    /// <summary>
    /// Position, jump and animation state of one bouncing character at the end of the title screen.
    /// </summary>
    public class CBouncingBaby
    {
        public float            fX;                 // Bouncing baby coordinates for end of title screen
        public float            fXV; 

        public float            fYOfs;
        public float            fJumpTimer;
        public float            fJumpHeight;
        public float            fJumpDelay;

        public float            fWalkCycle;
        public float            fSquishTimer;
        public float            fWalkCycleBlend;        // [-1..1]; left through right
        
        public bool             bActive;
        /// <summary>
        /// bActiveNext holds the active state to apply next.
        /// </summary>
        public bool             bActiveNext;
        public bool             bActiveAfterJump;       // Flag for re-entry at jump

        public CBlinker         m_xBlinker   = new CBlinker();
    }
}
