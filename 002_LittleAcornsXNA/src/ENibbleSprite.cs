/*
 * Mrs and Mr Nibbles sprites in pairs: body, blink and eyes; Count six.
 */
namespace LittleAcornsXNA
{
    public enum ENibbleSprite
    {
        MrsNibbles,
        MrNibbles,
        MrsNibblesBlink,
        MrNibblesBlink,
        MrsNibblesEyes,
        MrNibblesEyes,

        Count
    }
}
