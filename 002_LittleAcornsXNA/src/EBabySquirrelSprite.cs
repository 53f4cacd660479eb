/*
 * Names six baby squirrel sprite parts, and Count, placed last, equals six.
 */
namespace LittleAcornsXNA
{
    public enum EBabySquirrelSprite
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
