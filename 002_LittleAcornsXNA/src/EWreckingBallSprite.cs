/*
 * Wrecking ball sprites are pivot and ball, so Count equals two.
 */
namespace LittleAcornsXNA
{
    public enum EWreckingBallSprite
    {
        Pivot,
        Ball,

        Count
    }
}
