/*
 * Boss bee sprite parts use the same six names as the bee's.
 */
namespace LittleAcornsXNA
{
    public enum EBossBeeSprite
    {
        Body,
        Tail,
        Wing,
        EyesClosed,
        EyesOpen,
        EyesPupils,
        Count
    }
}
