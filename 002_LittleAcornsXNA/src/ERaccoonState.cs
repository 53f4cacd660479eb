/*
 * Raccoon states: idle, acquired, shooting and cooldown, numbered 0 to 3.
 */
namespace LittleAcornsXNA
{
    public enum ERaccoonState
    {
        Idle,
        Acquired,
        Shooting,
        Cooldown,
    }
}
