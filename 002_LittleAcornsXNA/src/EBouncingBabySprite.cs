/*
 * Bouncing baby sprite parts use the same six names as the baby squirrel's.
 */
namespace LittleAcornsXNA
{
    public enum EBouncingBabySprite
    {
        Body,
        BodyF,
        Tail,
        Eyes,
        Shades,
        Pupils,

        Count
    }
}
