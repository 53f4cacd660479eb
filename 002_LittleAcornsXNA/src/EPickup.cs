/*
 * Pickup kinds: acorn, five fruits, three power-ups and time; Count equals ten.
 */
namespace LittleAcornsXNA
{
    public enum EPickup
    {
        Acorn,
        Fruit1,
        Fruit2,
        Fruit3,
        Fruit4,
        Fruit5,
        Speed,
        Invincibility,
        Jump,
        Time,
        Count
    }
}
