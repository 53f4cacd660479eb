/*
 * Icon sprites are Bronze, Silver, Gold, Locked and GScore; Count is five.
 */
namespace LittleAcornsXNA
{
    public enum EIconSprite
    {
        Bronze,
        Silver,
        Gold,
        Locked,
        GScore,
        Count
    }
}
