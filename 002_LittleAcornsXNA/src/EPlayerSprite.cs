/*
 * Extra player sprites are a flip trail and three discarded items; Count is four.
 */
namespace LittleAcornsXNA
{
    public enum EPlayerSprite
    {
        FlipTrail,
        DiscardedMask,
        DiscardedPropHat,
        DiscardedHelmet,

        Count
    }
}
