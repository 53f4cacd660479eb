/*
 * Logical keys, where Max equals the twelve keys listed before it, and a per-touch record of press
 * and tap flags with the down, current and last positions in both plain and world form.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace TwoDeeXNA
{
    public enum EKeys
    {
        Left,
        Right,
        Up,
        Down,
        ActionA,
        ActionB,
        ActionX,
        ActionY,
        ActionBack,
        ActionPause,
        ActionLBumper,
        ActionRBumper,

        Max
    }

    public struct STouch
    {
        public bool bDown;
        public bool bTap;

        public SVector2D vDownPos;
        public SVector2D vCurrPos;
        public SVector2D vLastPos;

        public SVector2D vDownPosWorld;
        public SVector2D vCurrPosWorld;
        public SVector2D vLastPosWorld;
    }
}
