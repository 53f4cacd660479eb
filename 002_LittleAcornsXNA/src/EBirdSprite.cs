/*
 * Ten bird sprite parts, including blink, blur and open-beak variants; Count equals ten.
 */
namespace LittleAcornsXNA
{
    public enum EBirdSprite
    {
        Body,
        Beret,
        Eyes,
        EyesBlink,
        Pupils,
        Wing,
        WingBlur,
        BeakClosed,
        BeakOpen,
        Egg,

        Count
    }
}
