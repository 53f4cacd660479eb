/*
 * Costume pieces in slot groups: nine head, six face, eight body and seven rope items, numbered 0
 * to 29.
 */
namespace LittleAcornsXNA
{
    public enum ECustomizeElement
    {
        /// <summary>
        /// Sits outside the 0-based run, so it never clashes with an item.
        /// </summary>
        None = -1,

        // Head
        Fez,
        Bowler,
        SantaHat,
        BigHair,
        Headphones,
        VikingHelmet,
        DinoHead,
        Afro,
        PirateHat,

        // Face
        Moustache,
        RedNose,
        Shades,
        ZombieFace,
        StarGlasses,
        PiratePatch,

        // Body
        Tie,
        Hawaiian,
        Tuxedo,
        BodyArt,
        RubberRing,
        DinoBody,
        Camoflage,
        PirateBelt,

        // Rope
        RopePink,
        RopeSnake,
        RopeRainbow,
        RopeBling,
        RopeRetro,
        RopeMech,
        RopePirate,

        Count
    }
}
