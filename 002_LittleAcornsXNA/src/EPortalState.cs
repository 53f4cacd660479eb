/*
 * Portal states: idle, entering and exiting, numbered 0 to 2.
 */
namespace LittleAcornsXNA
{
    public enum EPortalState
    {
        Idle,
        Entering,
        Exiting,
    }
}
