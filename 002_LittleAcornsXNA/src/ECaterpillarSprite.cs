/*
 * Caterpillar parts: head, four body segments, eyes, pupils and two antennae; Count is nine.
 */
namespace LittleAcornsXNA
{
    public enum ECaterpillarSprite
    {
        Head,
        BodySeg1,
        BodySeg2,
        BodySeg3,
        BodySeg4,
        Eyes,
        Pupils,
        AntennaL,
        AntennaR,

        Count
    }
}
