/*
 * Mole sprite parts, including a blink overlay and molehill; Count is four.
 */
namespace LittleAcornsXNA
{
    internal enum EMoleSprite
    {
        Body,
        Pupils,
        BlinkOverlay,
        MoleHill,

        Count
    }
}
