/*
 * Conker parts are shell, highlight, two shell halves and the conker; Count is five.
 */
namespace LittleAcornsXNA
{
    public enum EConkerSprite
    {
        Shell,
        ShellHighlight,
        ShellHalfL,
        ShellHalfR,
        Conker,

        Count
    }
}
