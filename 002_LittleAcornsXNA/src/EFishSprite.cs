/*
 * Fish sprite parts are body and tail, so Count equals two.
 */
namespace LittleAcornsXNA
{
    public enum EFishSprite
    {
        Body,
        Tail,

        Count
    }
}
