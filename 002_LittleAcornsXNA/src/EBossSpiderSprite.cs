/*
 * Boss spider sprite parts, web included; Count, placed last, equals six.
 */
namespace LittleAcornsXNA
{
    public enum EBossSpiderSprite
    {
        Body,
        Legs,
        Antenna,
        Eyes,
        Pupils,
        Web,

        Count
    }
}
