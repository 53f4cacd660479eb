/*
 * Cannon states are idle, loading, aiming and firing, numbered 0 to 3.
 */
namespace LittleAcornsXNA
{
    public enum ECannonState
    {
        Idle,
        Loading,
        Aiming,
        Firing
    }
}
