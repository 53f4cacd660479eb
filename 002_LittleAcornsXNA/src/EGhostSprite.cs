/*
 * The ghost has a single body sprite, so Count equals one.
 */
namespace LittleAcornsXNA
{
    public enum EGhostSprite
    {
        Body,

        Count
    }
}
