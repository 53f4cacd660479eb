/*
 * The portal has a single swirl sprite, so Count equals one.
 */
namespace LittleAcornsXNA
{
    public enum EPortalSprite
    {
        Swirl,

        Count
    }
}
