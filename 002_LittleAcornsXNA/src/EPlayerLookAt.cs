/*
 * Targets the player can look toward; Count equals four.
 */
namespace LittleAcornsXNA
{
    public enum EPlayerLookAt
    {
        Acorn,
        Fruit,
        Baby,
        Exit,

        Count
    }
}
