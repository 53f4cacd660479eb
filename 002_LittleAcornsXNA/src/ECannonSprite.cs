/*
 * Cannon sprite parts are barrel, base and smoke, so Count is three.
 */
namespace LittleAcornsXNA
{
    public enum ECannonSprite
    {
        Barrel,
        Base,
        Smoke,

        Count
    }
}
