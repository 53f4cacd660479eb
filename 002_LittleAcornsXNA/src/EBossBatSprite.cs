/*
 * Boss bat sprite parts, five in all, so Count equals five.
 */
namespace LittleAcornsXNA
{
    public enum EBossBatSprite
    {
        Body,
        Wing,
        Eyes,
        Pupils,
        Fangs,

        Count
    }
}
