/*
 * Player states from Spawning through Dead and Inactive, nine in all.
 */
namespace LittleAcornsXNA
{
    public enum EPlayerState
    {
        Spawning,
        Active,
        Exiting,
        Cannon,
        Portal,
        Drowning,
        Dying,
        Dead,
        Inactive,
    };
}
