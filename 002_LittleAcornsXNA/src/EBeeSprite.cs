/*
 * Bee sprite parts with closed, open and pupil eye layers; Count equals six.
 */
namespace LittleAcornsXNA
{
    public enum EBeeSprite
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
