/*
 * Squirrel accessory sprites, twenty-four in all. Their order differs from ECustomizeElement and
 * DinoTail has no item there, so casting one enum to the other mismatches entries.
 */
namespace LittleAcornsXNA
{
    internal enum ESquirrelAccessorySprite
    {
        Bowler,
        Fez,
        Moustache,
        RedNose,
        Hawaiian,
        Tie,
        Tuxedo,
        BodyArt,
        SantaHat,
        BigHair,
        Headphones,
        VikingHelmet,
        Shades,
        DinoHead,
        Afro,
        ZombieFace,
        StarGlasses,
        RubberRing,
        DinoBody,
        DinoTail,
        CamoShirt,
        PirateHat,
        PiratePatch,
        PirateBelt,

        Count
    }
}
