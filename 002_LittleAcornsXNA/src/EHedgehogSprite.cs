/*
 * Hedgehog sprite parts with open and blinking eyes; Count equals four.
 */
namespace LittleAcornsXNA
{
    public enum EHedgehogSprite
    {
        Body,
        Eyes,
        EyesBlink,
        Pupils,

        Count
    }
}
