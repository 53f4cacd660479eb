/*
 * Scroll bar and handle sprites, so Count equals two.
 */
namespace LittleAcornsXNA
{
    public enum EScrollSprite
    {
        ScrollBar,
        ScrollHandle,

        Count
    }
}
