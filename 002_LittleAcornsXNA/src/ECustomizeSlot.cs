/*
 * Costume slots are body, face, head and rope, so Count equals four.
 */
namespace LittleAcornsXNA
{
    public enum ECustomizeSlot
    {
        Body,
        Face,
        Head,
        Rope,

        Count
    }
}
