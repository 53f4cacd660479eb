/*
 * Squirrel parts: body, tail, masked body, props, spring, four eye variants and pupils. Count
 * equals twelve.
 */
namespace LittleAcornsXNA
{
    internal enum ESquirrelSprite
    {
        Body,
        Tail,
        BodyMasked,
        Helmet,
        PropHat,
        Prop,
        Spring,
        Eyes,
        Eyes_Cough,
        Eyes_Blink,
        Eyes_Masked,
        Pupils,

        Count
    }
}
