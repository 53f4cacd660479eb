/*
 * Player power-ups are speed, jump, invincibility and time; Max equals four.
 */
namespace LittleAcornsXNA
{
    public enum EPlayerPowerUp
    {
        Speed,
        Jump,
        Invincibility,
        Time,

        Max
    };
}
