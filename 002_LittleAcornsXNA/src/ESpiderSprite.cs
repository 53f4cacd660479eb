/*
 * Spider sprite parts with three eye layers; Count equals six.
 */
namespace LittleAcornsXNA
{
    public enum ESpiderSprite
    {
        Body,
        Legs,
        Whisker,
        EyesClosed,
        EyesOpen,
        EyesPupils,

        Count
    }
}
