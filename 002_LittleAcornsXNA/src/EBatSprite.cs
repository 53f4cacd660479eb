/*
 * Bat sprite parts are body, wing, fangs, eyes and pupils, so Count is five.
 */
namespace LittleAcornsXNA
{
    public enum EBatSprite
    {
        Body,
        Wing,
        Fangs,
        Eyes,
        Pupils,

        Count
    }
}
