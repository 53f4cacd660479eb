/*
 * Croc sprite parts, including teeth and a blink overlay; Count equals five.
 */
namespace LittleAcornsXNA
{
    public enum ECrocSprite
    {
        Lower,
        Upper,
        Pupils,
        UpperTeeth,
        BlinkOverlay,

        Count
    }
}
