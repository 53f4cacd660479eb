/*
 * The frog has a single body sprite, so Count equals one.
 */
namespace LittleAcornsXNA
{
    public enum EFrogSprite
    {
        Body,

        Count
    }
}
